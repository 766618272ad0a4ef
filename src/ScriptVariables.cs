/*
 * Keeps named float variables, each a base value plus an ordered list of operations applied to it.
 * Callers go by name through the outer Append, Remove and Get, which forward to a per-name
 * instance that Require creates on demand. Sustained operations stay in the list under an id until
 * removed. One-off operations are folded into a compatible entry or into the base value where
 * possible, and appended otherwise, which keeps the list short. Get replays the list over the base
 * value only after a change has marked the cached result stale.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ScriptVariables
/// </summary>
public class ScriptVariables
{
    #region Operations

    /// <summary>
    /// The float Combine has no case for None: it leaves the value as is and returns false.
    /// </summary>
    public enum Operations
    {
        None = -1,
        Override,
        Add,
        Sub,
        Mul,
        Div
    }

    #endregion Operations

    #region Variable Instances

    public abstract class VariableInstance
    {
        #region Constructors

        protected VariableInstance() { }

        #endregion Constructors
    }

    /// <summary>
    /// The result is BaseValue with each entry of Augmentations applied in list order by Combine,
    /// which a subclass supplies for T.
    /// </summary>
    public abstract class VariableInstance<T> : VariableInstance
    {
        #region Types

        public struct Augmentation
        {
            /// <summary>
            /// -1 for one-off entries; sustained ones get the value Append returned.
            /// </summary>
            public int Id;
            public T Value;
            public Operations Op;
            /// <summary>
            /// Sustained entries are never merged into, and they stay until removed by id or
            /// cleared by a one-off Override.
            /// </summary>
            public bool IsSustained;

            public Augmentation(Operations op, T value, bool sustained = false, int id = -1)
            {
                Op = op;
                Value = value;
                IsSustained = sustained;
                Id = id;
            }
        }

        #endregion Types

        #region Variables

        public T BaseValue;
        public List<Augmentation> Augmentations;

        public T CachedValue;
        /// <summary>
        /// Set by Append and Remove; writing BaseValue or Augmentations directly does not set it,
        /// so Get can then return an old value.
        /// </summary>
        protected bool cacheInvalid = false;
        protected int nextId = 0;

        #endregion Variables


        protected VariableInstance() { }

        #region Methods

        /// <summary>
        /// Returns the new entry's id for a sustained op and -1 otherwise, as only sustained
        /// entries get an id.
        /// </summary>
        public int Append(Operations op, T value, bool sustained)
        {
            cacheInvalid = true;

            if (!sustained)
            {
                Augmentation aug = new Augmentation(op, value);

                // A one-off Override drops every entry, sustained ones too, and writes its value
                // into BaseValue, since nothing before it can affect the result. A fresh instance
                // also sends its first one-off op straight to BaseValue.
                if (op == Operations.Override || Augmentations == null)
                {
                    if (Augmentations != null)
                        Augmentations.Clear();
                    Combine(ref BaseValue, aug);
                    return -1;
                }
                else
                {
                    if (Augmentations == null)
                        Augmentations = new List<Augmentation>();

                    // -2 means an incompatible entry was hit, so the op keeps its own place after
                    // it. Example: with [Mul 2 sustained], a one-off Add 3 cannot join Mul and is
                    // appended, giving BaseValue*2+3.
                    int attempt = AttemptCollapse((Augmentations.Count - 1), aug);
                    if (attempt == -2)
                        Augmentations.Add(aug);
                    return -1;
                }
            }
            else
            {
                if (Augmentations == null)
                    Augmentations = new List<Augmentation>();

                // A new id is one more than the last id handed out. Example: after ids 0 to 4, the
                // next sustained id is 5, even once 4 is removed.
                int id = nextId++;
                Augmentations.Add(new Augmentation(op, value, sustained, id));
                return id;
            }
        }

        /// <summary>
        /// Deletes the entry with this id, searching from the end, and logs a warning if no entry
        /// has it. Its removal can leave a one-off entry right behind a compatible one, so the
        /// entries after it are tried against earlier ones again.
        /// </summary>
        public void Remove(int id)
        {
            if (Augmentations == null)
                return;

            int a;
            for (a = Augmentations.Count - 1; a >= 0; a--)
                if (Augmentations[a].Id == id)
                    break;
            if (a < 0)
            {
                UnityEngine.Debug.LogWarning("Augmentation id not found " + id);
                return;   // Not found
            }
            Augmentations.RemoveAt(a);

            // Only the first entry that merges is dropped. Example: in [Add 2 id 0, Mul 3 id 1,
            // one-off Add 1], removing id 1 puts Add 1 after the sustained Add 2, so 1 is added to
            // BaseValue and the entry goes.
            for (; a < Augmentations.Count; a++)
            {
                Augmentation aug = Augmentations[a];
                if (!aug.IsSustained)
                {
                    int attempt = AttemptCollapse(a - 1, aug);
                    if (attempt != -2)
                    {
                        Augmentations.RemoveAt(a);
                        break;
                    }
                }
            }

            cacheInvalid = true;
        }

        /// <summary>
        /// Walks back from a to the nearest non-sustained entry that can absorb aug, passing
        /// compatible sustained ones; adds and subtracts commute, as do multiplies and divides.
        /// Returns the index merged into, -1 after folding into BaseValue (at once when a is below
        /// 0), or -2 with nothing changed when an incompatible entry blocks the way.
        /// </summary>
        public int AttemptCollapse(int a, Augmentation aug)
        {
            for (; a >= 0; a--)
            {
                Augmentation aug2 = Augmentations[a];
                if (!IsCompatible(aug2.Op, aug.Op))
                    return -2;
                if (!aug2.IsSustained)
                {
                    if (Combine(ref aug2.Value, aug))
                    {
                        Augmentations[a] = aug2;
                        return a;
                    }
                }
            }
            Combine(ref BaseValue, aug);
            return -1;
        }

        /// <summary>
        /// An entry of op baseOp can absorb sup without changing the result. Example: Add 3
        /// followed by Sub 1 becomes Add 2, and Mul 2 followed by Div 4 becomes Mul 0.5. Override,
        /// Sub and Div entries never absorb anything; an Override entry is always sustained, and
        /// nothing is folded beneath it.
        /// </summary>
        private bool IsCompatible(Operations baseOp, Operations sup)
        {
            switch (baseOp)
            {
                case Operations.Override:
                    return false;
                case Operations.Add:
                    return (sup == Operations.Add) || (sup == Operations.Sub);
                case Operations.Mul:
                    return (sup == Operations.Mul) || (sup == Operations.Div);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Applies toAdd to value in place and returns whether it did; AttemptCollapse stores a
        /// merged entry only on true.
        /// </summary>
        protected abstract bool Combine(ref T value, Augmentation toAdd);

        public T Get()
        {
            if (this.cacheInvalid)
                UpdateCache();
            return CachedValue;
        }

        protected virtual void UpdateCache()
        {
            T value = BaseValue;

            if (Augmentations != null)
                for (int a = 0; a < Augmentations.Count; a++)
                {
                    Augmentation aug = Augmentations[a];
                    Combine(ref value, aug);
                }

            this.cacheInvalid = false;
            this.CachedValue = value;
        }

        #endregion Methods
    }

    public class VariableInstance_Float : ScriptVariables.VariableInstance<float>
    {
        protected override bool Combine(ref float value, VariableInstance<float>.Augmentation aug)
        {
            switch (aug.Op)
            {
                case Operations.Override:
                    value = aug.Value;
                    return true;
                case Operations.Add:
                    value += aug.Value;
                    return true;
                case Operations.Sub:
                    value -= aug.Value;
                    return true;
                case Operations.Mul:
                    value *= aug.Value;
                    return true;
                case Operations.Div:
                    value /= aug.Value;
                    return true;
            }
            return false;
        }
    }


    #endregion Variable Instances

    #region Properties

    public Dictionary<string, VariableInstance_Float> FloatVariables = new Dictionary<string, VariableInstance_Float>();

    #endregion Properties

    #region Methods

    /// <summary>
    /// Returns null rather than creating; a null name throws from the dictionary.
    /// </summary>
    public VariableInstance_Float GetVariable(string name)
    {
        VariableInstance_Float res;
        if (FloatVariables.TryGetValue(name, out res))
            return res;
        else
            return null;
    }

    public VariableInstance_Float Require(string name)
    {
        VariableInstance_Float res = GetVariable(name);
        if (res == null)
        {
            res = new VariableInstance_Float();
            FloatVariables.Add(name, res);
        }
        return res;
    }

    public int Append(string name, Operations op, float value, bool sustained)
    {
        VariableInstance_Float inst = Require(name);
        return inst.Append(op, value, sustained);
    }

    /// <summary>
    /// An unknown name is ignored silently, while an unknown id logs a warning.
    /// </summary>
    public void Remove(string name, int id)
    {
        VariableInstance_Float inst = GetVariable(name);
        if (inst != null)
            inst.Remove(id);
    }

    /// <summary>
    /// null tells an unknown name apart from a value of 0.
    /// </summary>
    public float? Get(string name)
    {
        VariableInstance_Float inst = GetVariable(name);
        return inst != null ? (float?)inst.Get() : null;
    }

    #endregion Methods
}
