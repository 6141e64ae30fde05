/*
 * Handles a free-text findings question: the position row (Model.Pl) is marked performed when
 * Beanstandungen or Massnahme holds text and the row is not Entfaellt, and unmarked when both are
 * empty. SetEvaluationResult runs before the base class in UpdateData, OnNextClicked and OnUpdate,
 * so the base always works with a freshly derived Durchgefuehrt. AddTextModules can also set the
 * flag from incoming modules before passing them on.
 */
using System.Collections.Generic;
using Tortenix.Core.Database.Tables;
using Tortenix.Core.Utils;


namespace Tortenix.Core.ViewModels
{
    public class CommentQuestionViewModel : BaseQuestionViewModel
    {
        public override void onNotTestable()
        {
            // The flag is reset, but UpdateData re-derives it through SetEvaluationResult, so text
            // already entered sets it again before the save.
            Model.Pl.Durchgefuehrt = false;
            UpdateData();
            SaveDataToDb();
        }

        public override void onTestable()
        {
            Model.Pl.Durchgefuehrt = false;
            UpdateData();
            SaveDataToDb();
            base.onTestable();
        }

        public override void UpdateData()
        {
            SetEvaluationResult();

            base.UpdateData();
        }

        protected override void OnNextClicked()
        {
            SetEvaluationResult();

            base.OnNextClicked();
        }

        protected override void OnUpdate()
        {
            if (Model != null)
            {
                SetEvaluationResult();
                base.OnUpdate();
            }
        }
        private void SetEvaluationResult()
        {
            GenerateNewTaskResult<bool>();

            // With text present but Entfaellt set, the flag is left as it was rather than cleared.
            if (Model.Pl.Beanstandungen != string.Empty || Model.Pl.Massnahme != string.Empty)
            {
                if (!Model.Pl.Entfaellt)
                {
                    Model.Pl.Durchgefuehrt = true;
                }
            }
            else
            {
                Model.Pl.Durchgefuehrt = false;
            }

            TaskResultHandling(false, true);
        }

        public override void AddTextModules(List<TextModuleViewModel> textModules)
        {
            if (textModules != null && textModules.Count > 0)
            {
                foreach (TextModuleViewModel entry in textModules)
                {
                    // Any module carrying diagnosis or action text sets the flag; modules never
                    // clear it.
                    if (entry.Diagonis != string.Empty || entry.Action != string.Empty)
                    {
                        if (!Model.Pl.Entfaellt)
                        {
                            Model.Pl.Durchgefuehrt = true;
                        }
                    }
                }
            }

            base.AddTextModules(textModules);
        }
    }
}
