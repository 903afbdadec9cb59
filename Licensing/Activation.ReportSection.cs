using System.Text;
using System.Management;

namespace Licensing
{
	internal sealed partial class Activation
	{
		internal sealed partial class ReportSection
		{
			#region Methods.
			/// <summary>
			/// Adds a new entry under the key, or gives the existing one the new value, so callers
			/// need not check first. An existing entry also gets the section's name as its comment.
			/// </summary>
			public void SetEntry(string key, string value)
			{
				Activation.ConfigEntry entry = null;
				if (!this.ContainsEntry(key))
				{
					entry = new Activation.ConfigEntry(key, value, Activation.ParseState.Error, null);
					((Activation.ListBackedDictionary)this.entries).Add(key, entry);
				}
				else
				{
					entry = (Activation.ConfigEntry)((Activation.ListBackedDictionary)this.entries)[key];
					entry.SetValue(value);
					entry.SetComment((string)this.name);
				}
			}
			/// <summary>
			/// Adds a comment item. Its key is a fixed prefix plus the running number, so each call
			/// yields a new numbered key.
			/// </summary>
			public void AddComment(string comment)
			{
				string key = Resources2.StringTable.GetString(8708) + this.nextCommentNumber;
				Activation.ConfigEntry entry = new Activation.ConfigEntry(key, null, Activation.ParseState.Warning, comment);
				((Activation.ListBackedDictionary)this.entries).Add(key, entry);
				// The number advances only after Add returns, so a failed add keeps its number.
				this.nextCommentNumber++;
			}
			/// <summary>
			/// A comment item with no text, written as an empty line.
			/// </summary>
			public void AddBlankLine()
			{
				this.AddComment(null);
			}
			/// <summary>
			/// Removing an absent key does nothing.
			/// </summary>
			public void RemoveEntry(string key)
			{
				if (this.ContainsEntry(key))
				{
					((Activation.ListBackedDictionary)this.entries).Remove(key);
				}
			}
			#endregion
		}
	}
}
