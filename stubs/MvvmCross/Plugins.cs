// Stand-in for MvvmCross 3's Messenger, File, Json and WebBrowser plug-ins (not served here). The messenger
// holds each subscription weakly through its token; the file store keeps files in the folder it is given; the
// JSON converter hands on to Newtonsoft.Json; the web browser task is a plain stand-in that writes the address
// it was asked to open, as no browser is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.Platform;
using Newtonsoft.Json;

namespace Cirrious.MvvmCross.Plugins.Messenger
{
    public abstract class MvxMessage
    {
        /// <summary>Nothing here reads the sender, so it is not kept.</summary>
        protected MvxMessage(object sender)
        {
        }
    }

    /// <summary>The subscription lives as long as its token does.</summary>
    public sealed class MvxSubscriptionToken
    {
        internal MvxSubscriptionToken(Type messageType, Action<MvxMessage> deliver)
        {
            MessageType = messageType;
            Deliver = deliver;
        }

        internal Type MessageType { get; }
        internal Action<MvxMessage> Deliver { get; }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;
        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly List<WeakReference<MvxSubscriptionToken>> _subscriptions = new List<WeakReference<MvxSubscriptionToken>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage =>
            Add(new MvxSubscriptionToken(typeof(TMessage), m => deliveryAction((TMessage)m)));

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage =>
            Add(new MvxSubscriptionToken(typeof(TMessage), m =>
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(() => deliveryAction((TMessage)m))));

        private MvxSubscriptionToken Add(MvxSubscriptionToken token)
        {
            lock (_subscriptions)
                _subscriptions.Add(new WeakReference<MvxSubscriptionToken>(token));
            return token;
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            List<MvxSubscriptionToken> tokens;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(w => !w.TryGetTarget(out _));
                tokens = _subscriptions.Select(w => w.TryGetTarget(out var t) ? t : null)
                    .Where(t => t != null && t.MessageType.IsInstanceOfType(message)).ToList();
            }
            foreach (var token in tokens)
                token.Deliver(message);
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.File
{
    public interface IMvxFileStore
    {
        void WriteFile(string path, Action<Stream> writeMethod);
        bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod);
    }

    public class MvxFileStore : IMvxFileStore
    {
        private readonly string _basePath;

        public MvxFileStore(string basePath)
        {
            _basePath = basePath;
            Directory.CreateDirectory(basePath);
        }

        public void WriteFile(string path, Action<Stream> writeMethod)
        {
            using (var stream = System.IO.File.Create(Path.Combine(_basePath, path)))
                writeMethod(stream);
        }

        /// <summary>False when the file doesn't exist, else what the read method says.</summary>
        public bool TryReadBinaryFile(string path, Func<Stream, bool> readMethod)
        {
            var fullPath = Path.Combine(_basePath, path);
            if (!System.IO.File.Exists(fullPath))
                return false;
            using (var stream = System.IO.File.OpenRead(fullPath))
                return readMethod(stream);
        }
    }
}

namespace Cirrious.MvvmCross.Plugins.Json
{
    public class MvxJsonConverter : IMvxJsonConverter
    {
        public string SerializeObject(object toSerialise) => JsonConvert.SerializeObject(toSerialise);

        public T DeserializeObject<T>(string inputText) => JsonConvert.DeserializeObject<T>(inputText);
    }
}

namespace Cirrious.MvvmCross.Plugins.WebBrowser
{
    public interface IMvxWebBrowserTask
    {
        void ShowWebPage(string url);
    }

    public class MvxWebBrowserTask : IMvxWebBrowserTask
    {
        private readonly TextWriter _output;

        public MvxWebBrowserTask(TextWriter output)
        {
            _output = output;
        }

        public void ShowWebPage(string url) => _output.WriteLine("Browser opens " + url);
    }
}
