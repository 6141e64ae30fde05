/*
 * Messenger payload with an untyped Model and a Type value, so receivers can test ViewModelType
 * before casting Model.
 */
using System;
using MvvmCross.Plugin.Messenger;

namespace Tortenix.Core.Services.Messages
{
    public class ModelChangedMessage : MvxMessage
    {
        public object Model { get; set; }
        public Type ViewModelType { get; set; }
        
        public ModelChangedMessage(object sender, object model, Type viewModelType) : base(sender)
        {
            Model = model;
            ViewModelType = viewModelType;
        }
    }
}
