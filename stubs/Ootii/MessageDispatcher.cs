// Stand-in for ootii's message dispatcher (com.ootii.Messages): listeners by message type, immediate and delayed messages.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace com.ootii.Messages
{
    public delegate void MessageHandler(IMessage rMessage);

    public interface IMessage
    {
        string Type { get; set; }
        object Sender { get; set; }
        object Data { get; set; }
        float Delay { get; set; }
    }

    public class Message : IMessage
    {
        public string Type { get; set; }
        public object Sender { get; set; }
        public object Data { get; set; }
        public float Delay { get; set; }
    }

    public static class MessageDispatcher
    {
        private static readonly Dictionary<string, List<MessageHandler>> listeners = new Dictionary<string, List<MessageHandler>>();
        private static readonly List<KeyValuePair<double, IMessage>> delayed = new List<KeyValuePair<double, IMessage>>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        static MessageDispatcher()
        {
            FrameRunner.OnFrame += DeliverDue;
        }

        /// <summary>
        /// rImmediate is ignored, so adding or removing a handler always takes effect at once.
        /// ootii, without rImmediate, applies the change from a cache on its next update.
        /// </summary>
        public static void AddListener(string rMessageType, MessageHandler rHandler, bool rImmediate = false)
        {
            if (!listeners.TryGetValue(rMessageType, out List<MessageHandler> list))
            {
                list = new List<MessageHandler>();
                listeners[rMessageType] = list;
            }
            if (!list.Contains(rHandler))
            {
                list.Add(rHandler);
            }
        }

        public static void RemoveListener(string rMessageType, MessageHandler rHandler, bool rImmediate = false)
        {
            if (listeners.TryGetValue(rMessageType, out List<MessageHandler> list))
            {
                list.Remove(rHandler);
            }
        }

        public static void SendMessage(string rType, float rDelay = 0f)
        {
            SendMessage(new Message { Type = rType, Sender = "", Delay = rDelay });
        }

        // ootii's filter form (UserLoginTools' RunLogin); the stand-in keeps no filters: the type's listeners get it
        public static void SendMessage(string rType, string rFilter, float rDelay = 0f)
        {
            SendMessage(rType, rDelay);
        }

        public static void SendMessage(object rSender, string rType, object rData, float rDelay = 0f)
        {
            SendMessage(new Message { Type = rType, Sender = rSender, Data = rData, Delay = rDelay });
        }

        public static void SendMessageData(string rType, object rData, float rDelay = 0f)
        {
            SendMessage(new Message { Type = rType, Sender = "", Data = rData, Delay = rDelay });
        }

        public static void SendMessage(IMessage rMessage)
        {
            if (rMessage.Delay > 0f)
            {
                lock (delayed)
                {
                    delayed.Add(new KeyValuePair<double, IMessage>(clock.Elapsed.TotalSeconds + rMessage.Delay, rMessage));
                }
                return;
            }
            if (listeners.TryGetValue(rMessage.Type, out List<MessageHandler> list))
            {
                foreach (MessageHandler handler in list.ToArray())
                {
                    handler(rMessage);
                }
            }
        }

        private static void DeliverDue()
        {
            List<IMessage> due = new List<IMessage>();
            lock (delayed)
            {
                double now = clock.Elapsed.TotalSeconds;
                for (int i = 0; i < delayed.Count; i++)
                {
                    if (delayed[i].Key <= now)
                    {
                        due.Add(delayed[i].Value);
                        delayed.RemoveAt(i);
                        i--;
                    }
                }
            }
            foreach (IMessage message in due)
            {
                message.Delay = 0f;
                SendMessage(message);
            }
        }
    }
}
