/*
 * Wraps the Pk record that a comment screen works with.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class CommentModel
    {
        public Pk Pk { get; set; }
    }
}
