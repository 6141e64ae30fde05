/*
 * View model for one article field. It exposes Label and Content for binding and keeps both in
 * step with the ArticleFieldModel. Reads come from the model, writes go back into it and raise
 * change notifications. UpdateData pushes the model's current values through the setters.
 */
using System;
using Tortenix.Core.Models;

namespace Tortenix.Core.ViewModels
{
    public class ArticleFieldViewModel : BaseTortenixViewModel<ArticleFieldModel, object>
    {
        /// <summary>
        /// Cache used only to compare against in the setter; each read of Label overwrites it.
        /// </summary>
        private string label;
        public string Label
        {
            // Returns Model.Label, or "" when there is no model, and caches the result.
            get
            {
                label = "";
                if (Model != null)
                    label = Model.Label;

                return label;
            }
            set
            {
                // The cache starts as null, so the first set always goes through. After that, a
                // value equal to the last one read or set is ignored, and nothing is raised.
                if ((label == null) || !label.Equals(value))
                {
                    label = value;

                    if (Model != null)
                        Model.Label = label;

                    RaisePropertyChanged(() => Label);
                }
            }
        }

        /// <summary>
        /// Same caching pattern as label.
        /// </summary>
        private string content;
        public string Content
        {
            get
            {
                content = "";
                if (Model != null)
                    content = Model.Content;

                return content;
            }
            set
            {
                if ((content == null) || !content.Equals(value))
                {
                    content = value;

                    if (Model != null)
                        Model.Content = content;

                    RaisePropertyChanged(() => Content);
                }
            }
        }

        /// <summary>
        /// Dereferences Model, so Model must be set before this is called. If Model.Label is "Name"
        /// and the cache is null, the setter stores "Name", writes it back to the model and raises
        /// the Label change. The base update runs last.
        /// </summary>
        public override void UpdateData()
        {
            Label = this.Model.Label;
            Content = this.Model.Content;
            base.UpdateData();
        }
    }
}
