/*
 * USS class names for the primary and secondary button styles.
 */
namespace Script.UI_Script.Toolkit.Utility
{
	public class UIStrings
	{
		public const string ButtonPrimaryClass = "button--primary";
		public const string ButtonSecondaryClass = "button--secondary";
	}
}
