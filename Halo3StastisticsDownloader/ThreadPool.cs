/*
 * Runs a fixed number of named worker threads. Each takes queued Data requests in first-in,
 * first-out order and hands it to the Downloader as a cached page or a web page, according to its
 * state. AddRequest and GetRequest change the queue under the same lock. Workers keep polling
 * until Data.Cancel is set and the queue is empty.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace Halo3StastisticsDownloader
{
    class ThreadPool
    {
        public enum ThreadStates
        {
            WebRequest,
            CachedRequest
        }

        public struct ThreadState
        {
            public ThreadStates State;
            public Data data;

            public ThreadState(ThreadStates State, Data data)
            {
                this.State = State;
                this.data = data;
            }
        }

        private List<ThreadState> States = new List<ThreadState>(10);
        object context = new object();
        static bool ForceClose = false; 
        Downloader dl;

        public ThreadPool(int Threads, Downloader dl)
        {
            this.dl = dl;
            ThreadStart RequestProcess = new ThreadStart(ThreadPoolThread);

            for (int iThread = 0; iThread < Threads; iThread++)
            {
                Thread Thread = new Thread(RequestProcess);
                Thread.Name = "ThreadPool: " + iThread;
                Thread.Start();
            }
        }

        public void AddRequest(ThreadStates State, Data d)
        {
            lock (context) States.Add(new ThreadState(State, d));
        }

        /// <summary>
        /// Returns default(ThreadState), whose data is null, when the queue is empty; the worker
        /// treats that as nothing to do.
        /// </summary>
        private ThreadState GetRequest()
        {
            lock (context)
            {
                if (States.Count == 0)
                    return default(ThreadState);

                ThreadState t = States[0];
                States.Remove(t);
                return t;
            }
        }

        public void ThreadPoolThread()
        {
            // Once Cancel is set, the 50 ms pause is skipped, so the remaining requests are
            // drained without delay before the thread exits.
            while (!Data.Cancel || States.Count > 0)
            {
                ThreadState ts = GetRequest();
                if (ts.data != null)
                    if (ts.State == ThreadStates.CachedRequest)
                        dl.ProcessCachedPage(ts.data);
                    else
                        dl.ProcessWebPage(ts.data);
                if (!Data.Cancel)
                    Thread.Sleep(50);
            }
            Console.WriteLine("Exiting Threadpool Thread" + Thread.CurrentThread.Name);
        }
    }
}
