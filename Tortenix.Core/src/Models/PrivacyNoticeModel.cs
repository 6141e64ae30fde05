/*
 * Carries the privacy notice text that the screen shows.
 */
namespace Tortenix.Core.Models
{
    public class PrivacyNoticeModel
    {
       public string PrivacyNoticeText { get; set; }
    }
}
