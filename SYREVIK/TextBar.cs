using System.Windows.Forms;

namespace SYREVIK {
	/// <summary>
	/// A slider whose int Value AppPersistence stores and restores by this type's name.
	/// </summary>
	public class TextBar : TrackBar {
	}

	/// <summary>
	/// A button whose Text AppPersistence stores and restores by this type's name.
	/// </summary>
	public class TextButton : Button {
	}
}
