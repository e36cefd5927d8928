// Stand-in for the Smart Localization plug-in. The scripts import its namespace and use nothing
// from it; this is its language manager, which holds nothing.
namespace SmartLocalization
{
	public class LanguageManager { }
}
