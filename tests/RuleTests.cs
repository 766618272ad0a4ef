/*
 * Exercises the small utilities on their own, outside any running game: timers, animated and eased
 * values, a soft clamp, the text parser, script variables, the serializer, a weighted stack, track
 * lookup and track meshes, material flashing, a bullet barrel and a camera drag. Tests that build
 * scene objects or advance the clock with Engine.Run call Engine.Reset first, so each starts from
 * a fresh scene and clock. The pure-value tests build their objects directly and need neither.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>Rules of the first commit's utilities that the jobs compute with.</summary>
public class RuleTests
{
    [Fact]
    public void RepeaterTriggerKeepsTheOvershootCappedAtAFractionOfTheInterval()
    {
        var r = new Repeater(2);
        r.Update(TimeSpan.FromSeconds(2.5));
        Assert.True(r.Expired);
        // Interval 2 and elapsed 2.5 give an overshoot of 0.5. That is within the cap of 0.5 × 2 =
        // 1, so it carries over whole and the timer is no longer expired.
        r.Trigger(0.5f);
        Assert.Equal(0.5f, r.TimeSince, 3);
        Assert.False(r.Expired);

        r.SetTime(5);
        // At 5 the overshoot is 3, over the cap of 1, so the assertion expects TimeSince to be cut
        // to 1.
        r.Trigger(0.5f);
        Assert.Equal(1f, r.TimeSince, 3);
    }

    [Fact]
    public void AnimatedFieldModifiersHoldBackTheirAmountUntilTheirTimeHasPassed()
    {
        Engine.Reset();
        var f = new AnimatedField { Value = 1000 };
        // Set makes the shown value match 1000 before the raise of 200, which the two modifiers of
        // 100 then hold back.
        f.Set();
        f.Value += 200;
        f.CreateModifier(100, 0, 1);
        f.CreateModifier(100, 1, 3);
        Assert.Equal(1000, f.ValueD);   // both whole: one just started, one in its delay
        // The second modifier waits 1 and then runs 3, so at 1.5 only 0.5 of its 3 has passed.
        // 1200 − 83.3 = 1116.7, which the assertion expects to read as 1116.
        Engine.Run(1.5f);
        Assert.Equal(1116, f.ValueD);   // the first is spent and dropped; the second holds 5/6 of 100
        // By 4.5 seconds both modifiers are past their end, so the full 1200 shows.
        Engine.Run(3);
        Assert.Equal(1200, f.ValueD);
    }

    [Fact]
    public void AnimatedFieldEasesTheShownValueOntoTheTotalWithoutOvershoot()
    {
        // A small jump and a very large one, so the easing is checked for overshoot and stalling
        // at both scales.
        foreach (var jump in new[] { 1000L, 10000000L })
        {
            var f = new AnimatedField();
            f.Set();
            f.Value = jump;
            // After one frame of 1/30 s the shown value must have moved but not arrived.
            f.Update(1 / 30f);
            Assert.InRange(f.ValueD, 1, jump - 1);
            for (int i = 0; i < 60; i++)
            {
                long last = f.ValueD;
                // Each further frame may only move toward the total, never back and never past it.
                f.Update(1 / 30f);
                Assert.InRange(f.ValueD, last, jump);
            }
            // 61 frames, about two seconds, are enough to land exactly on the total.
            Assert.Equal(jump, f.ValueD);
        }
    }

    [Fact]
    public void SoftClampMovesFreelyInsideAndEverLessPastABound()
    {
        // Inside the range the delta is added unchanged: 0.5 + 0.25 = 0.75.
        Assert.Equal(0.75f, Mathf2.SoftClamp(0.5f, 0.25f, 0, 1), 4);
        float v = 1, step = 1;
        for (int i = 0; i < 3; i++)
        {
            // From the upper bound, each push of 1 must still move by at least 0.01. It must also
            // move at least 0.01 less than the step before, so progress past the bound keeps
            // shrinking.
            float next = Mathf2.SoftClamp(v, 1, 0, 1);
            Assert.InRange(next - v, 0.01f, step - 0.01f);
            step = next - v;
            v = next;
        }
        // Pushed out by 5 and back by 5 from 0.5, the value returns to 0.5 within three places, so
        // the resistance is undone symmetrically.
        Assert.Equal(0.5f, Mathf2.SoftClamp(Mathf2.SoftClamp(0.5f, 5, 0, 1), -5, 0, 1), 3);
    }

    [Fact]
    public void TextParserReadsRoutineLinesAsTheirReadersDo()
    {
        // Speech: the speaker before ':' cut at '<', the text after; the sub-parser stays in its span.
        var p = new TextParser("Commander<b>: Build  a tower.", 0, -1, true, "");
        // The sub-parser covers only "Commander<b>", and taking from it leaves the parent just
        // past the ':'.
        var sub = p.CreateSubUntil(":");
        Assert.Equal("Commander", sub.TakeUntil("<"));
        // TakeUntil has consumed the '<' itself, so the rest of the span starts at 'b'.
        Assert.Equal("b>", sub.TakeString());
        // The space after ':' is skipped, but the double space inside the text is kept.
        Assert.Equal("Build  a tower.", p.TakeString());

        // Expression: a failed match leaves the position; the first option that matches wins.
        var e = new TextParser("TerranTower.Count >= -2.5", 0, -1, true, "");
        Assert.False(e.Match("Terran.Bot"));
        Assert.Equal(0, e.I);
        Assert.True(e.Match("TerranTower.Count"));
        // ">=" is listed before ">" so the longer operator is tried first; the returned 0 is the
        // index of the option that matched.
        Assert.Equal(0, e.Match(new[] { ">=", ">" }));
        // The spaces before the number are skipped, and the minus sign and decimal part are read.
        Assert.Equal(-2.5f, e.TakeFloat(), 4);
        Assert.True(e.IsAtEnd);

        // Tap target: an optional '.' after the prefix, a word, an index; no digits gives the default.
        var t = new TextParser("Alien.TerranPlatform[3]", 0, -1, true, "");
        Assert.True(t.MatchExp("Alien", '.'));
        Assert.Equal("TerranPlatform", t.TakeWord());
        Assert.True(t.Match('['));
        Assert.Equal(3, t.TakeInt());
        // At ']' there are no digits, so the given default 7 comes back.
        Assert.Equal(7, t.TakeInt(7));
        Assert.True(t.Match(']'));

        // Item: a quoted item and the separator after it.
        var item = new TextParser("\"a b\" , x", 0, -1, true, "");
        // The quotes are stripped and the inner space kept; the space before the comma does not
        // stop the following match.
        Assert.Equal("a b", item.TakeItem());
        Assert.True(item.Match(','));
    }

    [Fact]
    public void ScriptVariablesKeepEachSustainedChangeRemovableAndInItsPlace()
    {
        const ScriptVariables.Operations Add = ScriptVariables.Operations.Add;
        // Removing one sustained change leaves the next removable.
        var v = new ScriptVariables.VariableInstance_Float();
        // Append returns an id for each sustained change, which Remove later takes back.
        int a = v.Append(Add, 5, true), b = v.Append(Add, 2, true);
        v.Remove(a);
        v.Remove(b);
        Assert.Equal(0, v.Get());

        // An id handed out after a lasting change is new, so Remove takes the change it names.
        v = new ScriptVariables.VariableInstance_Float();
        a = v.Append(Add, 1, true);
        v.Append(ScriptVariables.Operations.Mul, 2, false);
        v.Append(Add, 5, true);
        // Only the sustained +5 should remain once the +1 is gone, so the value asserted is 5.
        v.Remove(a);
        Assert.Equal(5, v.Get());

        // A lasting change after a sustained override applies on top of it.
        v = new ScriptVariables.VariableInstance_Float();
        v.Append(ScriptVariables.Operations.Override, 10, true);
        // 10 from the override plus the lasting 3 gives 13.
        v.Append(Add, 3, false);
        Assert.Equal(13, v.Get());
    }

    [Fact]
    public void SerializerReadsAnEmptyArrayAsEmptyAndNullAsNull()
    {
        var stream = new MemoryStream();
        var w = new SerialWriter(stream);
        int[] ints = new int[0], none = null;
        string[] strings = new string[0];
        w.Serialize(ref ints); w.Serialize(ref none); w.Serialize(ref strings);
        w.Flush();
        var r = new SerialReader(new MemoryStream(stream.ToArray()));
        // The targets are preset to the opposite of what was written, so the assertions show the
        // reader replaces them rather than keeping them.
        ints = null; none = new int[1]; strings = null;
        r.Serialize(ref ints); r.Serialize(ref none); r.Serialize(ref strings);
        Assert.Empty(ints);
        Assert.Null(none);
        Assert.Empty(strings);
    }

    [Fact]
    public void SummationStackDropsTheWeightOfAnItemRemovedThatCameInAtOnce()
    {
        Engine.Reset();
        var s = new SummationStack<float, float>((res, v, amount) => res + v * amount);
        s.Add(1, 0, 0);
        s.Add(2, 0, 0);
        // Both items went in with zero for the other two arguments. Removing 2 must take its whole
        // weight, leaving only the value 1 once a frame has run.
        s.Remove(2);
        Engine.Run(0.1f);
        Assert.Equal(1, s.GetValue(), 3);
    }

    [Fact]
    public void AnEmptyTrackGivesItsStartAsTheNearestPoint()
    {
        Engine.Reset();
        var track = new GameObject("Track").AddComponent<Track>();
        // A track with no nodes still answers, with node 0.
        Assert.Equal(0, track.GetNearestPoint(Vector3.one).NodeId);
    }

    [Fact]
    public void DamageFlashTintsEachMaterialAndLeavesAnEmptySlotEmpty()
    {
        Engine.Reset();
        var go = new GameObject("Unit");
        var rend = go.AddComponent<MeshRenderer>();
        var body = new Material((Shader)null);
        // The second slot is left null to check that the flash does not fill it in.
        rend.sharedMaterials = new[] { body, null };
        var flash = new MaterialFlash();
        flash.UpdateState(go, Color.red);
        Assert.Equal(Color.red, rend.sharedMaterials[0].color);
        // The cast to object compares the raw reference, bypassing Unity's overloaded equality, so
        // the slot must be truly null.
        Assert.True((object)rend.sharedMaterials[1] == null);
        flash.UpdateState(go, Color.clear);
        // Clearing the flash must put back the original shared material instance, not a copy.
        Assert.Same(body, rend.sharedMaterials[0]);
    }

    [Fact]
    public void BarrelRetriggeredWithinHalfASecondFiresNoRowTwice()
    {
        Engine.Reset();
        var batch = new GameObject("Bullets").AddComponent<BulletBatch>();
        var filter = batch.gameObject.AddComponent<MeshFilter>();
        var barrel = new GameObject("Barrel").AddComponent<TEBarrel6x6>();
        barrel.Bullets = batch;
        // The short run lets the batch and barrel start before the first trigger.
        Engine.Run(0.1f);
        barrel.Trigger(Time.time);
        Engine.Run(0.25f);              // rows 0-2 of 6 fired
        barrel.Trigger(Time.time);      // again: the rows fired count, the other three follow
        Engine.Run(0.6f);
        // The assertion expects 144 vertices, four per bullet of a 6 × 6 barrel, so no row appears
        // in the mesh twice.
        Assert.Equal(6 * 6 * 4, filter.sharedMesh.vertices.Length);
    }

    [Fact]
    public void ACancelledCameraDragPutsTheCameraBackWhereItStarted()
    {
        Engine.Reset();
        var cam = new GameObject("Camera").AddComponent<Camera>();
        cam.gameObject.tag = "MainCamera";
        cam.transform.position = new Vector3(5, 10, 5);
        cam.transform.rotation = Quaternion.Euler(90, 0, 0);
        var drag = new GameObject("Drag").AddComponent<WorldDrag>();
        drag.Camera = cam;
        var press = new Performance(new List<Vector2> { new Vector2(540, 960) });
        // The finger moves 100 pixels sideways from where it pressed.
        press.Update(new List<Vector2> { new Vector2(640, 960) });
        drag.UpdateInteraction(press);
        Assert.NotEqual(5f, cam.transform.position.x);
        // Cancelling must undo the move exactly, and the drag object itself must stay at the
        // origin.
        drag.CancelInteraction(press);
        Assert.Equal(new Vector3(5, 10, 5), cam.transform.position);
        Assert.Equal(Vector3.zero, drag.transform.position);
    }

    [Fact]
    public void ATrackMeshFromInsideACurveRunsOnFromItsStart()
    {
        Engine.Reset();
        var track = new GameObject("Track").AddComponent<Track>();
        track.nodes.Add(new Track.Node { Direction = Vector2.up, Distance = 2, Radius = 2 });
        var filter = track.gameObject.AddComponent<MeshFilter>();
        var strip = track.gameObject.AddComponent<TrackMesh>();
        strip.Track = track;
        // The mesh starts one unit in, partway through the curve of radius 2.
        strip.UpdateMesh(1, float.MaxValue);
        var uv = filter.sharedMesh.uv;
        // The strip starts at v = 1. Each vertex is compared with the one two back, its
        // counterpart in the previous pair, so v must never fall along the strip.
        Assert.Equal(1f, uv[0].y);
        for (int i = 2; i < uv.Length; i++)
            Assert.True(uv[i].y >= uv[i - 2].y, "the strip folds back at pair " + i / 2);
    }
}
