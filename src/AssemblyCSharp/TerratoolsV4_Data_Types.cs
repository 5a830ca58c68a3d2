/*
 * Holds two small display-side records: a property whose value may carry a label and is shown on
 * one line or several, and a link with name, URL, id and caption.
 */
namespace AssemblyCSharp
{
	public class DisplayProperty
	{
		public enum PropType
		{
			SingleLine,
			MultiLine
		}

		public string label;
		public string value;
		public PropType type;

		public DisplayProperty(string label_, string value_, PropType type_ = PropType.SingleLine)
		{
			this.label = label_;
			this.value = value_;
			this.type = type_;
		}

		/// <summary>
		/// A value-only property; its label is left null.
		/// </summary>
		public DisplayProperty(string value_, PropType type_ = PropType.SingleLine)
			: this(null, value_, type_)
		{ }

		/// <summary>
		/// A bool value is stored as the text "Yes" or "No".
		/// </summary>
		public DisplayProperty(string label_, bool value_, PropType type_)
			: this(label_, value_ ? "Yes" : "No", type_)
		{ }
	}

	public class InfoLink
	{
		public InfoLink()
		{
		}

		public string Name {
			get;
			set;
		}

		public string Url {
			get;
			set;
		}

		public string Id {
			get;
			set;
		}

		public string Caption {
			get;
			set;
		}
	}
}
