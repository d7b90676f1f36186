/*
 * Watches the device location and publishes each fix, or a failure, as a LocationMessage. Start
 * runs the watcher at fine accuracy and arms two timers: a 15-second fix timeout and a 3-minute
 * running limit, after which Stop tears everything down. When the fine timeout fires with no fix,
 * a fresh cached location is published instead; if none is fresh, the watcher restarts at coarse
 * accuracy with a second 15-second timeout, and that one publishes a Timeout error. Timer
 * callbacks run on pool threads, while the watcher itself is started on the main thread.
 */
using System;
using System.Threading;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Plugins.Location;
using Cirrious.MvvmCross.Plugins.Messenger;

namespace SynoTix.Core.Services
{
    public class LocationService : MvxMainThreadDispatchingObject, ILocationService
    {
        /// <summary>
        /// Age limit, in minutes, for a cached location to stand in for a fix after a timeout.
        /// </summary>
        private const int MaxMinuteDifference = 5;
        /// <summary>
        /// Seconds to wait for a fix at each accuracy level; also the base of the running limit.
        /// </summary>
        private const int ForceTimeoutSeconds = 15;
        /// <summary>
        /// Largest Coordinates.Accuracy accepted for a cached location, in the watcher's own
        /// accuracy units.
        /// </summary>
        private const double MaxAccuracy = 5000.0;

        private readonly IMvxLocationWatcher _watcher;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// These resolve to the Timer declared in this namespace, whose Dispose cancels the pending
        /// callback.
        /// </summary>
        private Timer _timeoutTimer;
        private Timer _maxRunningTimer;

        public LocationService(IMvxLocationWatcher watcher, IMvxMessenger messenger)
        {
            _watcher = watcher;
            _messenger = messenger;
        }

        /// <summary>
        /// If the watcher is already running, the running limit is kept but the fine timeout is
        /// armed again.
        /// </summary>
        public void Start()
        {
            StartWatcher(true);
        }

        public void Stop()
        {
            StopTimeoutTimer();
            StopMaxRunningTimer();
            _watcher.Stop();
        }

        private void StopTimeoutTimer()
        {
            if (_timeoutTimer != null)
            {
                _timeoutTimer.Dispose();
                _timeoutTimer = null;
            }
        }

        private void StopMaxRunningTimer()
        {
            if (_maxRunningTimer != null)
            {
                _maxRunningTimer.Dispose();
                _maxRunningTimer = null;
            }
        }

        private void RestartMaxRunningTimer()
        {
            StopMaxRunningTimer();
            // 15 * 12 * 1000 ms = 180000 ms, fired once; it restarts whenever StartWatcher starts
            // a stopped watcher.
            _maxRunningTimer = new Timer(MaxRunningTimerExceeded, null, ForceTimeoutSeconds * 12*1000, Timeout.Infinite); // 3 minute
        }

        private void MaxRunningTimerExceeded(object state)
        {
            Stop();
        }

        /// <summary>
        /// Any fix, real or cached, cancels the pending timeout so no fallback runs after it. A NaN
        /// coordinate is still published, marked unsuccessful.
        /// </summary>
        private void OnLocation(MvxGeoLocation location)
        {
            StopTimeoutTimer();
            var msg = new LocationMessage(this)
                      {
                          Lat = location.Coordinates.Latitude,
                          Lon = location.Coordinates.Longitude,
                          Accuracy = location.Coordinates.Accuracy
                      };
            msg.IsSuccessful = !double.IsNaN(msg.Lat) && !double.IsNaN(msg.Lon);
            _messenger.Publish(msg);
        }

        private void OnError(MvxLocationError error)
        {
            _messenger.Publish(new LocationMessage(this)
                               {
                                   IsSuccessful = false,
                                   ErrorCode = error.Code
                               });
        }

        /// <summary>
        /// fFine chooses both the accuracy and the timeout handler that follows. The watcher is
        /// started only if it isn't running, but the timeout timer is always replaced, so the
        /// latest call decides which fallback runs.
        /// </summary>
        private void StartWatcher(bool fFine)
        {
            if (!_watcher.Started)
            {
                InvokeOnMainThread(() =>
                {
                    _watcher.Start(
                        new MvxLocationOptions
                        {
                            MovementThresholdInM = 1,
                            Accuracy = fFine ? MvxLocationAccuracy.Fine : MvxLocationAccuracy.Coarse,
                            TimeBetweenUpdates = new TimeSpan(0, 0, 10)
                        },
                        OnLocation,
                        OnError);
                });
                RestartMaxRunningTimer();
            }
            StopTimeoutTimer();
            // setup timeout
            _timeoutTimer = fFine
                                ? new Timer(FineLocationTimeout, null, ForceTimeoutSeconds*1000, Timeout.Infinite)
                                : new Timer(CoarseLocationTimeout, null, ForceTimeoutSeconds*1000, Timeout.Infinite);
        }

        /// <summary>
        /// Publishes a fresh cached location if there is one, even an inaccurate one as
        /// PositionUnavailable. Only when nothing is fresh does it stop the watcher and restart it
        /// in coarse mode, with no error sent yet.
        /// </summary>
        private void FineLocationTimeout(object state)
        {
            // stop and fire up a coarse request
            if (_watcher.Started)
            {
                if (!LocationTimeout(false, MaxAccuracy))
                {
                    _watcher.Stop();
                    StartWatcher(false);
                }
            }
        }

        /// <summary>
        /// The coarse timeout is final: with no fresh location it publishes a Timeout error, though
        /// the watcher keeps running until Stop or the running limit.
        /// </summary>
        private void CoarseLocationTimeout(object state)
        {
            if (_watcher.Started)
            {
                LocationTimeout(true, MaxAccuracy);
            }
        }

        /// <summary>
        /// Returns whether a message was published. The current location is preferred over the last
        /// seen one. A fresh location that fails maxAccuracy gives PositionUnavailable rather than
        /// being dropped, and a null maxAccuracy accepts any accuracy.
        /// </summary>
        private bool LocationTimeout(bool fMessageOnError, double? maxAccuracy)
        {
            MvxGeoLocation location = null;
            var fSent = false;
            // option #1: use the watcher's current location 
            if (ValidateLocationTimestamp(_watcher.CurrentLocation))
            {
                location = _watcher.CurrentLocation;
            }
            // option #2: use the last seen location 
            else if (ValidateLocationTimestamp(_watcher.LastSeenLocation))
            {
                location = _watcher.LastSeenLocation;
            }
            // otherwise: error
            else if (fMessageOnError)
            {
                OnError(new MvxLocationError(MvxLocationErrorCode.Timeout));
                fSent = true;
            }
            // if accurate enough, use location
            if (location != null)
            {
                if (ValidateLocationAccuracy(location, maxAccuracy))
                {
                    OnLocation(location);
                }
                else
                {
                    OnError(new MvxLocationError(MvxLocationErrorCode.PositionUnavailable));
                }
                fSent = true;
            }
            return fSent;
        }

        private bool ValidateLocationTimestamp(MvxGeoLocation location)
        {
            // Fresh means under 5 minutes old by UTC: 4.9 minutes passes, 5.0 does not.
            return location != null && (DateTimeOffset.UtcNow - location.Timestamp).TotalMinutes < MaxMinuteDifference;
        }

        private bool ValidateLocationAccuracy(MvxGeoLocation location, double? maxAccuracy)
        {
            return location != null && (maxAccuracy == null || location.Coordinates.Accuracy <= maxAccuracy.Value);
        }
    }
}
