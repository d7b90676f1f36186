/*
 * Keeps feedback and app settings together in one XML file through the MvvmCross file store. Each
 * store call reads the whole file, replaces one part and writes it all back, so the other part
 * survives; each get reads the file afresh, with no cache. A missing or unreadable file reads as
 * null, and storing settings also publishes a SettingsChangedMessage.
 */
using System;
using System.Xml.Serialization;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using SynoTix.Core.Model;

namespace SynoTix.Core.Services
{
    public class PersistentData
    {
        public Feedback Feedback { get; set; }
        public AppSettings Settings { get; set; }
    }

    public class PersistentDataService : IPersistentDataStoreService
    {
        #region Members
        
        /// <summary>
        /// One serializer for the PersistentData root, reused by every read and write.
        /// </summary>
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(PersistentData));

        private readonly IMvxFileStore _fileStore;
        private readonly IMvxMessenger _messenger;

        private const string InstanceFileName = "SynoTixData.xml";

        #endregion

        public PersistentDataService(IMvxFileStore fileStore, IMvxMessenger messenger)
        {
            _fileStore = fileStore;
            _messenger = messenger;
        }

        #region Private helper methods
        
        private void StorePersistentData(PersistentData data)
        {
            _fileStore.WriteFile(InstanceFileName, 
                (stream) =>
                {
                    // If the store hands over no stream, nothing is serialized.
                    if (stream != null)
                        _serializer.Serialize(stream, data);
                });
        }
        
        /// <summary>
        /// Reads the persistent data.
        /// </summary>
        /// <returns>The persistent data.</returns>
        /// <remarks>
        /// Reads the persistent data from the local store, or returns null if none could be read.
        /// </remarks>
        private PersistentData GetPersistentData()
        {
            PersistentData data = null;

            _fileStore.TryReadBinaryFile(InstanceFileName, 
                                         stream =>
                {
                    if (stream != null)
                    {
                        try
                        {
                            // A root that is not PersistentData gives null through as, just like a
                            // failed read.
                            data = _serializer.Deserialize(stream) as PersistentData;
                        }
                        catch (Exception)
                        {
                            // Just silently swallow the exception if we fail to deserialize the cache as this is
                            // not a critical step.
                        }
                    }

                    // Returns true even when deserializing failed, so the read never reports
                    // failure; data simply stays null.
                    return true;
                });
            
            return data;
        }
        
        #endregion

        #region IPersistentDataStoreService implementation

        public void StoreFeedback(Feedback feedback)
        {
            // With no readable file a fresh object is used, so the written file holds only this
            // feedback and no settings; an unreadable file is overwritten this way.
            var data = GetPersistentData() ?? new PersistentData();
            data.Feedback = feedback;
            StorePersistentData(data);
        }

        public Feedback GetFeedback()
        {
            var data = GetPersistentData();
            // Null both when no file could be read and when feedback was never stored.
            return data == null
                ? null
                : data.Feedback;
        }

        public void StoreSettings(AppSettings settings)
        {
            var data = GetPersistentData() ?? new PersistentData();
            data.Settings = settings;
            StorePersistentData(data);
            // Published after the write, carrying the new settings so subscribers need not reload
            // them.
            _messenger.Publish(new SettingsChangedMessage(this, settings));
        }

        public AppSettings GetSettings()
        {
            var data = GetPersistentData();
            return data == null
                ? null
                : data.Settings;
        }

        #endregion
    }
}
