using System.Text;
using System.Management;

namespace Licensing
{
	internal sealed partial class Activation
	{
		internal sealed partial class ReportSection
		{
			#region e: Methods.
			/// <summary>
			/// Adds a new entry under the key, or retargets the existing one, so callers need not
			/// check first.
			/// </summary>
			public void SetEntry(string e, string o)
			{
				Activation.ConfigEntry t = null;
				if (!this.ContainsEntry(e))
				{
					t = new Activation.ConfigEntry(e, o, Activation.ParseState.Error, null);
					((Activation.ListBackedDictionary)this.entries).Add(e, t);
				}
				else
				{
					t = (Activation.ConfigEntry)((Activation.ListBackedDictionary)this.entries)[e];
					t.SetTarget(o);
					t.SetDetail((string)this.name);
				}
			}
			/// <summary>
			/// Generated keys are a fixed prefix plus the counter, so each call yields a new
			/// numbered key.
			/// </summary>
			public void GenerateKey(string e)
			{
				string o = Resources2.StringTable.GetString(8708) + this.counter;
				Activation.ConfigEntry t = new Activation.ConfigEntry(o, (string)null, Activation.ParseState.Warning, e);
				((Activation.ListBackedDictionary)this.entries).Add(o, t);
				// The counter advances only after Add returns, so a failed add keeps its number.
				this.counter++;
			}
			public void GenerateDefaultKey()
			{
				this.GenerateKey((string)null);
			}
			/// <summary>
			/// Removing an absent key does nothing.
			/// </summary>
			public void RemoveEntry(string e)
			{
				if (this.ContainsEntry(e))
				{
					((Activation.ListBackedDictionary)this.entries).Remove(e);
				}
			}
			#endregion
		}
	}
}
