// Replacement of MvvmCross plugins (MvvmCross.Plugin.Messenger, MvvmCross.Plugin.PictureChooser): messenger hub and picture chooser contract.
using System;
using System.Collections.Generic;
using System.IO;

namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        /// <summary>
        /// The sender is neither kept nor checked here; MvvmCross's MvxMessage stores it as Sender
        /// and rejects null.
        /// </summary>
        protected MvxMessage(object sender)
        {
        }
    }

    /// <summary>Keeps its subscription alive: the hub holds tokens weakly.</summary>
    public sealed class MvxSubscriptionToken
    {
        /// <summary>
        /// Unlike MvvmCross's token, this one is not IDisposable, so disposing it can't end a
        /// subscription; delivery ends only through Unsubscribe or when the token is collected.
        /// </summary>
        internal readonly Action<MvxMessage> Deliver;

        internal MvxSubscriptionToken(Action<MvxMessage> deliver)
        {
            Deliver = deliver;
        }
    }

    public interface IMvxMessenger
    {
        MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage;

        void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage;

        void Publish<TMessage>(TMessage message) where TMessage : MvxMessage;
    }

    /// <summary>Delivers on the publishing thread to the subscribers of the message's runtime type.</summary>
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, List<WeakReference<MvxSubscriptionToken>>> subscriptions = new Dictionary<Type, List<WeakReference<MvxSubscriptionToken>>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : MvxMessage
        {
            var token = new MvxSubscriptionToken(message => deliveryAction((TMessage)message));
            lock (subscriptions)
            {
                if (!subscriptions.TryGetValue(typeof(TMessage), out var list))
                {
                    subscriptions[typeof(TMessage)] = list = new List<WeakReference<MvxSubscriptionToken>>();
                }
                list.Add(new WeakReference<MvxSubscriptionToken>(token));
            }
            return token;
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken token) where TMessage : MvxMessage
        {
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue(typeof(TMessage), out var list))
                {
                    list.RemoveAll(r => !r.TryGetTarget(out var t) || t == token);
                }
            }
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            var targets = new List<MvxSubscriptionToken>();
            lock (subscriptions)
            {
                if (subscriptions.TryGetValue(message.GetType(), out var list))
                {
                    list.RemoveAll(r => !r.TryGetTarget(out _));
                    list.ForEach(r => { if (r.TryGetTarget(out var t)) targets.Add(t); });
                }
            }
            targets.ForEach(t => t.Deliver(message));
        }
    }
}

namespace MvvmCross.Plugin.PictureChooser
{
    /// <summary>Implemented by the device (camera / gallery) stand-in.</summary>
    public interface IMvxPictureChooserTask
    {
        void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);

        void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled);
    }
}
