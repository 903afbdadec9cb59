using System;
using System.Collections;
using System.Text;
using System.Management;

namespace Licensing
{
	internal sealed partial class Activation
	{
		/// <summary>
		/// Collection of ReportSection sets reachable by position or by name; the ICollection
		/// members pass straight through to the underlying dictionary.
		/// </summary>
		internal class SectionCollection : ICollection, IEnumerable
		{
			#region e: Variables.
			private object sections = null;
			#endregion

			#region e: Properties.
			/// <summary>
			/// Position lookup goes through ValueAt, not the name key.
			/// </summary>
			public Activation.ReportSection this[int e]
			{
				get
				{
					return (Activation.ReportSection)((Activation.ListBackedDictionary)this.sections).ValueAt(e);
				}
			}
			public Activation.ReportSection this[string e]
			{
				get
				{
					return (Activation.ReportSection)((Activation.ListBackedDictionary)this.sections)[e];
				}
			}
			#endregion

			#region e: ICollection.
			#region e: Properties.
			public int Count
			{
				get
				{
					return ((Activation.ListBackedDictionary)this.sections).Count;
				}
			}
			public object SyncRoot
			{
				get
				{
					return ((Activation.ListBackedDictionary)this.sections).SyncRoot;
				}
			}
			public bool IsSynchronized
			{
				get
				{
					return ((Activation.ListBackedDictionary)this.sections).IsSynchronized;
				}
			}
			#endregion

			#region e: Methods.
			/// <summary>
			/// Throws ArgumentException when a set of the same GetName() value is already stored;
			/// otherwise the set is stored under that name.
			/// </summary>
			public void AddSection(Activation.ReportSection e)
			{
				if (((Activation.ListBackedDictionary)this.sections).Contains(e.GetName()))
				{
					throw new ArgumentException(Resources2.StringTable.GetString(8728));
				}
				((Activation.ListBackedDictionary)this.sections).Add(e.GetName(), e);
			}
			public void RemoveSection(string e)
			{
				((Activation.ListBackedDictionary)this.sections).Remove(e);
			}
			public void CopyTo(Array e, int o)
			{
				((Activation.ListBackedDictionary)this.sections).CopyTo(e, o);
			}
			/// <summary>
			/// Typed copy to an ReportSection array, going through the plain ICollection CopyTo.
			/// </summary>
			public void CopyToArray(Activation.ReportSection[] e, int o)
			{
				((ICollection)this.sections).CopyTo(e, o);
			}
			public IEnumerator GetEnumerator()
			{
				return (IEnumerator)((Activation.ListBackedDictionary)this.sections).GetEnumerator2();
			}
			#endregion
			#endregion

			#region e: Constructors.
			public SectionCollection()
			{
				// Created here so the indexers, Count and enumeration never see a null dictionary.
				this.sections = new Activation.ListBackedDictionary();
			}
			#endregion
		}
	}
}
