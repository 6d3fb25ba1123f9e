// Stand-in for the Unity engine (UnityEngine): Behaviour, MonoBehaviour, coroutines and yield instructions.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enableSent;
        [NonSerialized] internal bool started;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (awoken && gameObject.Live && gameObject.activeInHierarchy)
                {
                    if (value)
                    {
                        Host.SendEnable(this);
                    }
                    else
                    {
                        Host.SendDisable(this);
                    }
                }
            }
        }

    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Host.coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Host.coroutines)
            {
                if (c.owner == this && c.routine == routine)
                {
                    c.done = true;
                }
            }
        }

        public void StopAllCoroutines()
        {
            Host.StopCoroutines(this);
        }

        public void Invoke(string methodName, float time)
        {
            var method = Host.FindMethod(GetType(), methodName, 0);
            if (method == null)
            {
                Console.Error.WriteLine("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.");
                return;
            }
            Host.timers.Add(new Host.Timer { time = Time.time + time, owner = this, name = methodName, action = () => Host.Call(this, method) });
        }

        public void CancelInvoke()
        {
            Host.timers.RemoveAll(t => t.owner == this && t.name != null);
        }

    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// A running coroutine: stepped by the host each frame once what it yielded is done.
    /// </summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal bool done;
        internal int frame;
        object waitingFor;
        float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready
        {
            get
            {
                switch (waitingFor)
                {
                    case WaitForSeconds _:
                        return Time.time >= resumeTime - 0.0001f;
                    case Coroutine c:
                        return c.done;
                    case AsyncOperation op:
                        return op.isDone;
                    default:
                        return true;
                }
            }
        }

        internal void Advance()
        {
            frame = Time.frameCount;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Host.Report(e);
                more = false;
            }
            if (!more)
            {
                done = true;
                return;
            }
            waitingFor = routine.Current;
            if (waitingFor is WaitForSeconds wait)
            {
                resumeTime = Time.time + wait.seconds;
            }
            else if (waitingFor is IEnumerator nested)
            {
                waitingFor = owner.StartCoroutine(nested);
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
