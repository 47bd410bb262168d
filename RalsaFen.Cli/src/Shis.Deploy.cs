/*
 * Walks a dynamic record through console prompts to re-tag it as a new entry, keeping any field
 * the user leaves blank.
 */
using RalsaFen.Client;
using System;

namespace RalsaFen.Cli
{
	public partial class Shis : BaseCmd , ICmd 
	{
	
		private void Deploy( dynamic c, string newtag)
		{
			Console.WriteLine(string.Format("Deploying [{0}:{1}]:", c.tag, c.version));
			if (string.IsNullOrEmpty(newtag)) {
				Console.WriteLine("New tag:");
				newtag = Console.ReadLine();
			}
			// The tag is stored lowercased, so typing "Beta" saves "beta".
			newtag = newtag.ToLower();
			c.tag = newtag;
			// The object no longer carries its previous identifier.
			c._id = null;
			Console.WriteLine(string.Format("Title:[{0}]", c.title));
			// Empty input keeps the value shown in brackets, as for container, summary and
			// category.
			var input = Console.ReadLine();
			if(!string.IsNullOrEmpty(input))
				c.title = input;
			Console.WriteLine(string.Format("Container:[{0}]", c.container));
			input = Console.ReadLine ();
			if (!string.IsNullOrEmpty (input))
				c.container = input;
			Console.WriteLine(string.Format("Short Summary:[{0}]", c.resume));
			input = Console.ReadLine();
			if(!string.IsNullOrEmpty(input))
				c.resume = input;
			Console.WriteLine(string.Format("Category:[{0}]", c.category));
			input = Console.ReadLine();
			if(!string.IsNullOrEmpty(input))
				c.category = input;
			Console.WriteLine("Price:");
			// Price is always replaced with the raw text, even when empty.
			c.price = Console.ReadLine();
		}
	}
}
