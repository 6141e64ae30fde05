/*
 * Wraps the single PLAnhang attachment that a camera detail screen shows.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.Models
{
    public class CameraDetailModel
    {
        public PLAnhang Picture { get; set; }
    }
}
