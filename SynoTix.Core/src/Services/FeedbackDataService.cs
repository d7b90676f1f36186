/*
 * Keeps an in-memory store of feedback drafts and feedback types, and runs the network calls that
 * fetch service definitions, post feedback and check for app updates. The network methods return
 * void and start a background task, so their outcome reaches callers only as a message published
 * on the messenger. Drafts go into and come out of the store as reflection-made copies, so a
 * caller's object is never the instance held in the dictionary. ToApiFeedback turns a draft into
 * the request body that PostFeedbackAsync sends, and CompareVersionNumbers decides whether
 * CheckForUpdate announces anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;
using SynoTix.Core.Model;

namespace SynoTix.Core.Services
{
    public class FeedbackDataService : IFeedbackDataService
    {
        private readonly IMvxMessenger _messenger;
        private readonly ISynoTixService _feedbackService;
        /// <summary>
        /// Guards lookups and writes on _feedbacks and the replacement of the _types table.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Keyed by Feedback.Id, a GUID string assigned on first insert; values are private copies
        /// that no caller holds.
        /// </summary>
        private IDictionary<string, Feedback> _feedbacks = new Dictionary<string, Feedback>();
        private IDictionary<string, FeedbackType> _types = new Dictionary<string, FeedbackType>();

        public FeedbackDataService(IMvxMessenger messenger, ISynoTixService feedbackService)
        {
            _messenger = messenger;
            _feedbackService = feedbackService;
        }

        /// <summary>
        /// The result arrives as a FeedbackServiceDefinitionMessage: Services is set when a
        /// response comes back, and IsSuccessful is false on a null response or any exception.
        /// </summary>
        public void GetFeedbackServiceDefinition(double lat, double lon, double? accuracy)
        {
            // Nothing awaits the task StartNew returns, so every exception has to be caught inside
            // the lambda and turned into a failure message.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var response = await _feedbackService.GetFeedbackServiceAsync(lat, lon, accuracy);
                    if (response != null)
                    {
                        _messenger.Publish(new FeedbackServiceDefinitionMessage(this)
                        {
                            Services = response.services
                        });
                    }
                    else
                    {
                        _messenger.Publish(new FeedbackServiceDefinitionMessage(this)
                        {
                            IsSuccessful = false
                        });
                    }
                }
                catch (Exception)
                {
                    _messenger.Publish(new FeedbackServiceDefinitionMessage(this)
                    {
                        IsSuccessful = false
                    });
                }
            });
        }

        /// <summary>
        /// A null feedback publishes nothing at all. Otherwise a FeedbackSentMessage is published,
        /// marked unsuccessful only when CreatedResponse is null, with ErrorCode copied from
        /// ErrorResponse when that is present.
        /// </summary>
        public void SendFeedback(Feedback feedback)
        {
            if (feedback != null)
            {
                Task.Factory.StartNew(async () =>
                {
                    try
                    {
                        var response = await _feedbackService.PostFeedbackAsync(ToApiFeedback(feedback));
                        var msg = new FeedbackSentMessage(this);
                        // A null response throws here and is reported by the catch below as an
                        // unsuccessful send.
                        if (response.CreatedResponse == null)
                        {
                            if (response.ErrorResponse != null)
                            {
                                msg.ErrorCode = response.ErrorResponse.reasonEnum;
                            }
                            msg.IsSuccessful = false;
                        }
                        _messenger.Publish(msg);
                    }
                    catch (Exception)
                    {
                        _messenger.Publish(new FeedbackSentMessage(this)
                        {
                            IsSuccessful = false
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Starts a blank draft and copies first name, last name and email from the stored draft
        /// prevId when it exists; phone and every other field start empty.
        /// </summary>
        public Feedback CreateNewFeedback(string prevId)
        {
            var ret = new Feedback();
            if (prevId != null)
            {
                var prev = Select(prevId);
                if (prev != null)
                {
                    ret.FirstName = prev.FirstName;
                    ret.LastName = prev.LastName;
                    ret.Email = prev.Email;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns a copy, so edits to the result leave the store untouched until passed to
        /// InsertOrUpdate; a null or unknown id gives null.
        /// </summary>
        public Feedback Select(string id)
        {
            Feedback ret = null;
            if (id != null)
            {
                lock (_lock)
                {
                    Feedback feedback;
                    if (_feedbacks.TryGetValue(id, out feedback))
                    {
                        ret = Copy(feedback, new Feedback());
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Stores a copy of feedback. A known Id replaces the stored entry; a null or unknown Id
        /// gets a fresh GUID.
        /// </summary>
        public void InsertOrUpdate(Feedback feedback)
        {
            lock (_lock)
            {
                var origFeedback = Copy(feedback, new Feedback());
                if (origFeedback.Id != null && _feedbacks.ContainsKey(origFeedback.Id))
                {
                    _feedbacks[origFeedback.Id] = origFeedback; // replace
                }
                else
                {
                    // The new id is written back into the caller's object, so calling again with
                    // that same object takes the replace branch instead of adding a second entry.
                    feedback.Id = origFeedback.Id = Guid.NewGuid().ToString();
                    _feedbacks.Add(origFeedback.Id, origFeedback);
                }
            }
        }

        /// <summary>
        /// Shallow copy of each public property of T through reflection: reference-typed values end
        /// up shared, not cloned. Every such property needs a public getter and setter, or SetValue
        /// throws.
        /// </summary>
        private static T Copy<T>(T source, T destination)
        {
            foreach (var pi in typeof(T).GetProperties())
            {
                pi.SetValue(destination, pi.GetValue(source, null), null);
            }
            return destination;
        }

        /// <summary>
        /// Replaces the whole table under _lock, as GetType reads it; a duplicate id throws from
        /// ToDictionary and leaves the earlier table in place.
        /// </summary>
        public void SetTypes(IEnumerable<FeedbackType> types)
        {
            lock (_lock)
            {
                _types = types.ToDictionary(x => x.id.ToString());
            }
        }

        /// <summary>
        /// Returns the stored values themselves, unlike GetType, which hands out copies.
        /// </summary>
        public IEnumerable<FeedbackType> GetTypes()
        {
            return _types.Values;
        }

        /// <summary>
        /// Looks up by the string form of the type's id, matching the keys SetTypes builds; returns
        /// a copy, or null for a null or unknown id.
        /// </summary>
        public FeedbackType GetType(string id)
        {
            FeedbackType ret = null;
            if (id != null)
            {
                lock (_lock)
                {
                    FeedbackType type;
                    if (_types.TryGetValue(id, out type))
                    {
                        ret = Copy(type, new FeedbackType());
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Language comes from the current UI culture. Party is attached only when at least one
        /// contact field is non-blank; a blank email is then sent as null while the other blank
        /// fields pass through as they are.
        /// </summary>
        private static ApiFeedback ToApiFeedback(Feedback feedback)
        {
            var ret = new ApiFeedback
            {
                description = feedback.Description,
                service_id = feedback.ServiceId,
                language = CultureInfo.CurrentUICulture.Name,
                category = feedback.Category
            };
            if (!string.IsNullOrWhiteSpace(feedback.FirstName) ||
                !string.IsNullOrWhiteSpace(feedback.LastName) ||
                !string.IsNullOrWhiteSpace(feedback.PhoneNumber) ||
                !string.IsNullOrWhiteSpace(feedback.Email))
            {
                ret.party = new ApiFeedbackParty
                {
                    firstname = feedback.FirstName,
                    surname = feedback.LastName,
                    phonenumber = feedback.PhoneNumber,
                    email = !string.IsNullOrWhiteSpace(feedback.Email) ? feedback.Email : null
                };
            }
            // A location needs both coordinates. Accuracy is rounded to a whole number, for
            // example 12.6 becomes 13.
            if (feedback.Lat != null && feedback.Lon != null)
            {
                ret.locations = new[]
                {
                    new ApiFeedbackLocation
                    {
                        accuracy = feedback.Accuracy != null ? Math.Round(feedback.Accuracy.Value) : default(double?),
                        lat = feedback.Lat.Value,
                        lon = feedback.Lon.Value
                    }
                };
            }
            // The Base64 string is sent unchanged as the single attachment, always labelled as a
            // JPEG.
            if (feedback.Base64Image != null)
            {
                ret.attachments = new[]
                {
                    new ApiFeedbackAttachment
                    {
                        name = "Image.jpg",
                        content_type = "image/jpg",
                        content = feedback.Base64Image
                    }
                };
            }
            return ret;
        }

        /// <summary>
        /// Publishes UpdateAvailableMessage only when the server reports something newer, so
        /// silence covers both "no update" and failure. A null currentVersion skips the request
        /// entirely.
        /// </summary>
        public void CheckForUpdate(string platform, string deviceModel, string currentVersion, string currentBuild)
        {
            if (currentVersion == null)
                return;

            Task.Factory.StartNew(async () =>
            {
                try
                {
					var response = await _feedbackService.GetCurrentAppVersionAsync(platform, deviceModel);
                    if (response != null)
                    {
                        // An update is reported if the version is newer, or if it is the same and the
                        // build is newer; any failure is swallowed and nothing is published.
                        var versionCompare = CompareVersionNumbers(response.version, currentVersion);
                        if (versionCompare > 0 ||
                            versionCompare == 0 && CompareVersionNumbers(response.build, currentBuild) > 0)
                        {
                            _messenger.Publish(new UpdateAvailableMessage(this)
                            {
                                Link = response.link,
                                UpdateNotes = response.note
                            });
                        }
                    }
                }
                catch
                {
                }
            });
        }

        /// <summary>
        /// Compares dotted numeric versions part by part after padding the shorter one with zeros:
        /// 1.2 against 1.2.0 gives 0, and 1.10 against 1.9 gives 1. A null input, an empty part or
        /// a non-numeric part makes int.Parse throw or the guard return, giving 0, so such a
        /// version never counts as newer.
        /// </summary>
        public static int CompareVersionNumbers(string versionA, string versionB)
        {
            if (versionA == null || versionB == null)
                return 0;

            try
            {
                var a = versionA.Split('.').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToList();
                var b = versionB.Split('.').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToList();
                while (a.Count < b.Count)
                    a.Add(0);
                while (b.Count < a.Count)
                    b.Add(0);
                for (var i = 0; i < a.Count; i++)
                {
                    if (a[i] > b[i])
                        return 1;
                    if (b[i] > a[i])
                        return -1;
                }
            }
            catch
            {
            }

            return 0;
        }
    }
}
