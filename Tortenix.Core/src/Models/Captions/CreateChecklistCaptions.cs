namespace Tortenix.Core.Models.Captions
{
	/// <summary>
	/// The values are caption keys and must match keys in the loaded JSON text files.
	/// </summary>
	public static class CreateChecklistCaptions
	{
		/// <summary>
		/// CreateChecklistView - Inspector Label
		/// </summary>
		public const string InspectorLabel = "CreateChecklistView_InspectorLabel";

		/// <summary>
		/// CreateChecklistView - Profile Picker Label
		/// </summary>
		public const string ProfileLabel = "CreateChecklistView_ProfileLabel";

		/// <summary>
		/// CreateChecklistView - Option Profile Picker Label
		/// </summary>
		public const string OptionProfileLabel = "CreateChecklistView_OptionProfileLabel";

		/// <summary>
		/// CreateChecklistView - CheckBox Label
		/// </summary>
		public const string CheckBoxLabel = "CreateChecklistView_CheckBoxLabel";

		/// <summary>
		/// CreateChecklistView - Navigation Bar Title
		/// </summary>
		public const string NavigationBarTitle = "CreateChecklistView_NavigationBarTitle";
		
		/// <summary>
		/// This key uses a different prefix from the other keys here. Keep it exactly as the JSON
		/// file spells it.
		/// </summary>
		public const string DoneText = "IOsCreateChecklistView_DoneText";
	}
}
