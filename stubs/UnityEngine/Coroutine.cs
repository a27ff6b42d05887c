// Stand-in for UnityEngine.YieldInstruction, Coroutine and WaitForSeconds (Unity engine): coroutines stepped once a frame by the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        double resumeAt;
        int steppedFrame = -1;
        Coroutine waitingFor;
        List<Coroutine> waiters;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal bool Ready => !done && waitingFor == null && steppedFrame < Time.frameCount && Time.Reached(resumeAt);

        internal void Step()
        {
            steppedFrame = Time.frameCount;
            resumeAt = 0;
            object current;
            try
            {
                if (!routine.MoveNext()) { Finish(); return; }
                if (done) return;
                current = routine.Current;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                Finish();
                return;
            }
            // Only WaitForSeconds, Coroutine and IEnumerator values are waited on here. Any other
            // yielded value, such as Unity's AsyncOperation, just lets the coroutine resume on the
            // next frame, where Unity would wait for the operation to finish.
            if (current is WaitForSeconds w) resumeAt = Time.timeD + w.seconds;
            else if (current is Coroutine c) WaitFor(c);
            else if (current is IEnumerator nested) WaitFor(owner.StartCoroutine(nested));
        }

        void WaitFor(Coroutine c)
        {
            if (c == null || c.done) return;
            waitingFor = c;
            (c.waiters ??= new List<Coroutine>()).Add(this);
        }

        // A coroutine that waits on this one goes on at once when this one ends.
        void Finish()
        {
            Stop();
            if (waiters == null) return;
            foreach (var w in waiters)
            {
                w.waitingFor = null;
                if (!w.done) w.Step();
            }
        }

        internal void Stop()
        {
            done = true;
            PlayerLoopRunner.coroutines.Remove(this);
        }
    }
}
