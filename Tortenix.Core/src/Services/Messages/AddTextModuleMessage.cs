/*
 * Messenger payload holding a TextModuleViewModel list. The list reference itself is stored, not
 * copied, so later changes by the sender are visible to receivers.
 */
using MvvmCross.Plugin.Messenger;
using Tortenix.Core.ViewModels;
using System.Collections.Generic;

namespace Tortenix.Core.Services.Messages
{
    public class AddTextModuleMessage : MvxMessage
    {
        public List<TextModuleViewModel> TextModules { get; set; }

        public AddTextModuleMessage(object sender, List<TextModuleViewModel> textModules) : base(sender)
        {
            TextModules = textModules;
        }
    }
}
