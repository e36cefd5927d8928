/*
 * Wraps one scenario XML element and copies its attributes into a name-to-value dictionary. Text
 * inserts the player's name, and GetResourcePath maps a tag to a resource path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TalkScenario
{
	public class TalkScenarioScriptNode
	{
		public TalkScenarioScriptNode(XmlElement element)
		{
			Element = element;
			Attribute = Element.Attributes
				.OfType<XmlAttribute>()
				.ToDictionary(x => x.Name, x => x.Value);
		}

		public XmlElement Element { get; private set; }

		public string TagName { get { return Element.Name; } }

		public Dictionary<string, string> Attribute { get; private set; }

		/// <summary>
		/// The player name fills {0} in the inner text, so any literal brace in the text must be
		/// doubled or string.Format throws.
		/// </summary>
		public string Text { get { return string.Format(Element.InnerText, PlayerData.Status.Name); } }

		public string GetResourcePath()
		{
			// Only "background", "chara" and "p" produce a path, built from their src or voice
			// attribute. For example, a src of "a" on background becomes "Story/Background/a". A
			// missing attribute or any other tag returns null.
			switch (TagName) {
			case "background":
				if (!Attribute.ContainsKey("src")) {
					return null;
				}
				return string.Format("Story/Background/{0}", Attribute["src"]);

			case "chara":
				if (!Attribute.ContainsKey("src")) {
					return null;
				}
				return string.Format("Story/Character/{0}", Attribute["src"]);

			case "p":
				if (!Attribute.ContainsKey("voice")) {
					return null;
				}
				return string.Format("Voice/{0}", Attribute["voice"]);
			}
			return null;
		}
	}
}
