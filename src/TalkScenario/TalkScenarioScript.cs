/*
 * Parses a scenario XML string into nodes. The element children of /scenario/head and
 * /scenario/body each become arrays of TalkScenarioScriptNode, and Elements lists the head nodes
 * followed by the body nodes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TalkScenario
{
	public class TalkScenarioScript
	{
		public TalkScenarioScript(string xml)
		{
			var doc = new XmlDocument();
			// With no resolver, the parser fetches no external DTDs or entities while loading.
			doc.XmlResolver = null;
			doc.LoadXml(xml);

			Head = doc.SelectNodes("/scenario/head/*")
				.OfType<XmlElement>()
				.Select(x => new TalkScenarioScriptNode(x))
				.ToArray();
			Body = doc.SelectNodes("/scenario/body/*")
				.OfType<XmlElement>()
				.Select(x => new TalkScenarioScriptNode(x))
				.ToArray();
			Elements = Head.Concat(Body);
		}

		public IEnumerable<TalkScenarioScriptNode> Head { get; private set; }

		public IEnumerable<TalkScenarioScriptNode> Body { get; private set; }

		public IEnumerable<TalkScenarioScriptNode> Elements { get; private set; }
	}
}
