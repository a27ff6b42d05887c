// Stand-in for UnityEngine.Awaitable (Unity engine): async methods resumed by the frame loop (next frame, after a time, at the end of the frame).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    [AsyncMethodBuilder(typeof(Awaitable.AwaitableAsyncMethodBuilder))]
    public class Awaitable
    {
        static readonly object gate = new object();
        static readonly List<(Awaitable awaitable, int frame)> nextFrame = new List<(Awaitable, int)>();
        static readonly List<(Awaitable awaitable, double time)> timed = new List<(Awaitable, double)>();
        static readonly List<Awaitable> endOfFrame = new List<Awaitable>();
        static readonly List<Awaitable> faulted = new List<Awaitable>();

        bool completed, observed;
        Exception error;
        Action continuation;

        internal Awaitable() { }

        internal void Complete(Exception e)
        {
            Action next;
            lock (gate)
            {
                if (completed) return;
                completed = true;
                error = e;
                if (e != null) faulted.Add(this);
                next = continuation;
                continuation = null;
            }
            next?.Invoke();
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Awaitable awaitable;
            internal Awaiter(Awaitable awaitable) { this.awaitable = awaitable; }
            public bool IsCompleted => awaitable.completed;

            public void GetResult()
            {
                awaitable.observed = true;
                if (awaitable.error != null) ExceptionDispatchInfo.Capture(awaitable.error).Throw();
            }

            public void OnCompleted(Action continuation)
            {
                lock (gate)
                {
                    if (!awaitable.completed) { awaitable.continuation += continuation; return; }
                }
                continuation();
            }

            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }

        static Awaitable Completed() => new Awaitable { completed = true };

        /// <summary>
        /// Unity's NextFrameAsync, WaitForSecondsAsync and EndOfFrameAsync each take an optional
        /// CancellationToken, and its Awaitable has a Cancel method. This stub has neither, so a
        /// pending wait can only end by completing or by Clear dropping it.
        /// </summary>
        public static Awaitable NextFrameAsync()
        {
            var a = new Awaitable();
            lock (gate) nextFrame.Add((a, Time.frameCount));
            return a;
        }

        public static Awaitable WaitForSecondsAsync(float seconds)
        {
            var a = new Awaitable();
            lock (gate) timed.Add((a, Time.timeD + seconds));
            return a;
        }

        public static Awaitable EndOfFrameAsync()
        {
            var a = new Awaitable();
            lock (gate) endOfFrame.Add(a);
            return a;
        }

        // There is one thread: the loop's. Code resumed off it (a Task's continuation) comes back through the loop.
        public static Awaitable MainThreadAsync()
        {
            if (PlayerLoopRunner.OnLoopThread) return Completed();
            var a = new Awaitable();
            PlayerLoopRunner.Post(() => a.Complete(null));
            return a;
        }

        /// <summary>
        /// Unity moves the rest of the method onto a thread-pool thread, but this stub returns an
        /// Awaitable that has already completed, so the code after the await keeps running on the
        /// thread that called it.
        /// </summary>
        public static Awaitable BackgroundThreadAsync() => Completed();

        // Called by the frame loop after Update.
        internal static void Tick()
        {
            var due = new List<Awaitable>();
            lock (gate)
            {
                nextFrame.RemoveAll(e => { if (e.frame >= Time.frameCount) return false; due.Add(e.awaitable); return true; });
                timed.RemoveAll(e => { if (!Time.Reached(e.time)) return false; due.Add(e.awaitable); return true; });
            }
            foreach (var a in due) Resume(a);
        }

        // Called by the frame loop at the end of the frame; a failed Awaitable that nobody awaited is logged.
        internal static void EndOfFrame()
        {
            Awaitable[] due, failed;
            lock (gate) { due = endOfFrame.ToArray(); endOfFrame.Clear(); }
            foreach (var a in due) Resume(a);
            lock (gate) { failed = faulted.ToArray(); faulted.Clear(); }
            foreach (var a in failed) if (!a.observed) Debug.LogException(a.error);
        }

        static void Resume(Awaitable a)
        {
            try { a.Complete(null); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Clear()
        {
            lock (gate) { nextFrame.Clear(); timed.Clear(); endOfFrame.Clear(); faulted.Clear(); }
        }

        public struct AwaitableAsyncMethodBuilder
        {
            Awaitable task;

            public static AwaitableAsyncMethodBuilder Create() => new AwaitableAsyncMethodBuilder { task = new Awaitable() };
            public Awaitable Task => task;
            public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
            public void SetStateMachine(IAsyncStateMachine stateMachine) { }
            public void SetResult() => task.Complete(null);
            public void SetException(Exception exception) => task.Complete(exception);

            public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
            {
                IAsyncStateMachine box = stateMachine;
                awaiter.OnCompleted(box.MoveNext);
            }

            public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
                where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
            {
                IAsyncStateMachine box = stateMachine;
                awaiter.UnsafeOnCompleted(box.MoveNext);
            }
        }
    }
}
