using System;

namespace SYREVIK
{
	/// <summary>
	/// The text shown for an enum member.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class LabeledEnumAttribute : Attribute
	{
		public string Label;
		public LabeledEnumAttribute(string label)
		{
			this.Label = label;
		}
	}
}
