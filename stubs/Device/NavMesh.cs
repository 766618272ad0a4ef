// Stand-in for the Unity engine: UnityEngine.AI (NavMesh, NavMeshHit, NavMeshAgent moving straight to its destination).
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public static class NavMesh
    {
        // The whole world is walkable: the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }
    }

    public class NavMeshAgent : Behaviour
    {
        float m_Speed = 3.5f;
        float m_AngularSpeed = 120f;
        float m_StoppingDistance;
        bool m_UpdateRotation = true;
        bool m_IsStopped;
        bool m_HasPath;
        Vector3 m_Destination;
        Vector3 m_Velocity;

        public float speed { get { return m_Speed; } }
        public float angularSpeed { get { return m_AngularSpeed; } }
        public float stoppingDistance { get { return m_StoppingDistance; } set { m_StoppingDistance = value; } }
        public bool updateRotation { get { return m_UpdateRotation; } set { m_UpdateRotation = value; } }
        public bool isStopped { get { return m_IsStopped; } set { m_IsStopped = value; } }
        public bool pathPending { get { return false; } }
        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 nextPosition { get { return transform.position; } }

        // Without a path, the agent's own position.
        public Vector3 destination { get { return m_HasPath ? m_Destination : transform.position; } }

        public float remainingDistance { get { return m_HasPath ? (m_Destination - transform.position).magnitude : 0f; } }

        public bool SetDestination(Vector3 target)
        {
            m_Destination = target;
            m_HasPath = true;
            return true;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            m_Velocity = new Vector3(0f, 0f, 0f);
            return true;
        }

        // Once a frame, after the scripts' Update (the engine calls it on active, enabled agents): an unstopped agent
        // with a path moves at its speed straight toward the destination until within stoppingDistance, turning to
        // face its way when updateRotation is on.
        void LateUpdate()
        {
            float dt = Time.deltaTime;
            var t = transform;
            var to = m_Destination - t.position;
            float dist = to.magnitude;
            if (!m_HasPath || m_IsStopped || dist <= m_StoppingDistance + 1e-4f)
            {
                m_Velocity = new Vector3(0f, 0f, 0f);
                return;
            }
            var dir = to / dist;
            t.position += dir * Mathf.Min(m_Speed * dt, dist - m_StoppingDistance);
            m_Velocity = dir * m_Speed;
            if (m_UpdateRotation && (dir.x != 0f || dir.z != 0f))
                t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(new Vector3(dir.x, 0f, dir.z)), m_AngularSpeed * dt);
        }
    }
}
