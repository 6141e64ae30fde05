/*
 * Holds one settable integer, idPk, to be passed as a parameter.
 */
using Tortenix.Core.Database.Tables;

namespace Tortenix.Core.ViewModels
{
	public class DetailsParameters
	{
		public int idPk { get; set; }
	}
}
