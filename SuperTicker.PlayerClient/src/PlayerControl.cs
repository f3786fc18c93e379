/*
 * Keeps a current show and a preloaded next show for a playout engine, swaps them, and tracks
 * whether output is on air. SetShow and PreloadShow build the next show from dynamic show data,
 * and ApplyNextShow promotes it under the state lock while carrying the on-air state across the
 * swap. By default SetOnline, SetOffline and Clear chain onto one pending task. With async set to
 * false they run at once under the same lock. Dispose releases both shows, their projects and the
 * engine.
 */
using BLSoft;
using SuperTicker.ClientAPI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SuperTicker.PlayerClient
{
    internal class PlayerControl : IDisposable
    {
        /// <summary>
        /// Passed into Show.CreateShow, so every show that PreloadShow builds is given this same
        /// list.
        /// </summary>
        private List<Project> projects;

        IDataAccess dataAccess;
        IEngine engine;

        // Going on and off air and switching shows run one at a time, and background calls run in
        // the order they were made.
        private readonly object stateLock = new object();
        /// <summary>
        /// Starts as a completed task, so the first queued call can run straight away.
        /// </summary>
        private Task pending = Task.FromResult(true);

        public PlayerControl(IDataAccess dataAccess, IEngine engine)
        {
            this.dataAccess = dataAccess;
            this.engine = engine;

            this.projects = new List<Project>();
        }

        public void Dispose()
        {
            lock (stateLock)
            {
                if (CurrentShow != null)
                {
                    CurrentShow.Project.Dispose();
                    CurrentShow.Dispose();
                    CurrentShow = null;
                }

                if (NextShow != null)
                {
                    NextShow.Project.Dispose();
                    NextShow.Dispose();
                    NextShow = null;
                }

                engine.Dispose();
                engine = null;
            }
        }

        /// <summary>
        /// Expects a current show to be set.
        /// </summary>
        public void ResetRundown()
        {
            CurrentShow.ResetRundown();
        }

        public bool SetShow(dynamic showData, string basePath, int deviceIndex, int layerOffset)
        {
            ErrorLog.Log(ErrorLogType.BUFFER, "PlayerControl.SetShow");

            // Example: with current id 5, passing id 5 returns false and changes nothing. Passing
            // id 7 when the preloaded show is already 7 skips the rebuild and promotes it. Null
            // data empties the next slot, so the current show is replaced by none.
            if (showData == null)
                NextShow = null;
            else if (CurrentShow != null && CurrentShow.Id == showData.id)
                return false;
            else if (NextShow == null || NextShow.Id != showData.id)
                PreloadShow(showData, basePath);

            return ApplyNextShow(deviceIndex, layerOffset);
        }

        public bool PreloadShow(dynamic showData, string basePath)
        {
            ErrorLog.Log(ErrorLogType.BUFFER, "PlayerControl.PreloadShow");

            // A negative id empties the next slot in the same way as null data. The method returns
            // whether a next show is now waiting.
            if (showData == null || showData.id < 0)
                NextShow = null;
            else if (NextShow == null || NextShow.Id != showData.id)
                NextShow = Show.CreateShow(dataAccess, engine, projects, showData, basePath);

            return (NextShow != null);
        }

        public bool ApplyNextShow(int deviceIndex, int layerOffset)
        {
            ErrorLog.Log(ErrorLogType.BUFFER, "PlayerControl.ApplyNextShow");

            lock (stateLock)
            {
                bool wasOnline = IsOnline;

                Show oldShow = CurrentShow;

                // A take-over is when both shows share one Project instance. The old show is then
                // not taken offline or cleared, and the new show takes over from it rather than
                // being put online.
                bool isTakeOver = (CurrentShow != null && NextShow != null && CurrentShow.Project == NextShow.Project);

                // The old show is taken offline before the swap, so its output stops before the
                // new show starts.
                if (CurrentShow != null && !isTakeOver)
                    CurrentShow.SetOffline();

                CurrentShow = NextShow;
                NextShow = null;

                // The new show is put on air only if the player was on air before the swap.
                if (wasOnline && CurrentShow != null && !isTakeOver)
                    CurrentShow.SetOnline(deviceIndex);

                if (isTakeOver)
                    CurrentShow.TakeOver(oldShow);

                if (oldShow != null)
                {
                    if (!isTakeOver)
                        oldShow.Clear();

                    // The old show is disposed in both branches.
                    oldShow.Dispose();
                }
            }

            return true;
        }

        public Show CurrentShow { get; set; }

        public Show NextShow { get; set; }

        public bool IsOnline { get; private set; }

        public bool SetOnline(int outputIndex, bool async = true)
        {
            if (async)
            {
                // Returns true at once; the real result and any exception stay in the queued
                // task.
                lock (stateLock)
                    pending = pending.ContinueWith(t => SetOnline(outputIndex, false), TaskScheduler.Default);
                return true;
            }

            lock (stateLock)
            {
                // Being online already returns at once, so a different outputIndex is not applied.
                if (IsOnline)
                    return true;

                IsOnline = true;

                if (CurrentShow != null)
                    CurrentShow.SetOnline(outputIndex);
            }

            return true;
        }

        public bool SetOffline(bool async = true)
        {
            if (async)
            {
                lock (stateLock)
                    pending = pending.ContinueWith(t => SetOffline(false), TaskScheduler.Default);
                return true;
            }

            lock (stateLock)
            {
                IsOnline = false;

                if (CurrentShow != null)
                    CurrentShow.SetOffline();
            }

            return true;
        }

        public bool Clear(bool async = true)
        {
            if (async)
            {
                lock (stateLock)
                    pending = pending.ContinueWith(t => Clear(false), TaskScheduler.Default);
                return true;
            }

            lock (stateLock)
            {
                // Clears the current show without calling SetOffline on it, even though the player
                // is marked offline.
                IsOnline = false;

                if (CurrentShow != null)
                    CurrentShow.Clear();
            }

            return true;
        }
    }
}
