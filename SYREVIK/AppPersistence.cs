/*
 * Saves and restores the state of a list of UI controls and data objects through one XML file.
 * AppPersistence walks objectList and writes each value into a single string dictionary. A known
 * control type stores its value as text under its Name. A NamedData or FormData item is stored as
 * an XML-serialized string under its own Name. save wraps the dictionary in PersistenceData and
 * hands it to Misc.SaveXml, and load reads it back with Misc.LoadXml and pushes each stored value
 * into the matching item. Both methods write any exception to the console and do not rethrow it.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using System.Security;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SYREVIK {
	/// <summary>
	/// Maps a key to stored text; the key is a Control.Name, NamedData.Name or FormData.Name, and
	/// the value is plain text or a whole XML document.
	/// </summary>
	[Serializable]
	public class ControlValue : SerializableDictionary<string, string> {
		public ControlValue() {
		}
	}
	[Serializable]
	public class PersistenceData {
		/// <summary>
		/// Is the only payload; PersistenceData exists to give the dictionary a root object for XML
		/// serialization.
		/// </summary>
		public ControlValue controlvalue;
		public PersistenceData() {
		}
	}
	[Serializable]
	public class NamedData {
		public string Name;
		public object Value;
		public NamedData() {
		}
		public NamedData(string name,object value) {
			this.Name = name;
			this.Value = value;
		}
		/// <summary>
		/// The type parameter named Type hides System.Type here, and the cast throws
		/// InvalidCastException if Value holds a different type.
		/// </summary>
		public Type Get<Type>() {
			return (Type)this.Value;
		}
	}
	[Serializable]
	public class FormData {
		public Control obj;
		public string Name;
		public string MemberName;
		public object Value {
			// A public field is looked up first and a public property second; if neither has that
			// name, the getter yields null.
			get {
				var t = obj.GetType();
				var fieldinfo = t.GetField(MemberName);
				if(fieldinfo != null) {
					return fieldinfo.GetValue(obj);
				} else {
					var prop = t.GetProperty(MemberName);
					if(prop != null) {
						return prop.GetValue(obj);
					}else {
						return null;
					}
				}
				
			}
			// Writes the field if one exists, then the property if one exists; if neither exists,
			// the value is dropped.
			set {				
				var t = obj.GetType();
				var fieldinfo = t.GetField(MemberName);
				if(fieldinfo != null) {
					fieldinfo.SetValue(obj,value);
				} 
				var prop = t.GetProperty(MemberName);
				if(prop != null) {
					prop.SetValue(obj,value);
				}
			}
		}
		public FormData() {
		}
		/// <summary>
		/// The key is built from the control's name and every parent's name joined with dots, ending
		/// in the member name, for example "Form1.panel1.Text".
		/// </summary>
		public FormData(Control obj, string name) {
			this.obj = obj;
			this.MemberName = name;
			Control o = obj;
			string n = name;
			string s = ".";
			// Walks up to the top parent, prefixing each name, so textBox1 inside panel1 inside
			// Form1 with member "Text" builds "textBox1.Text", then "panel1.textBox1.Text", then
			// "Form1.panel1.textBox1.Text".
			while(o != null){
				n = o.Name + s + n; 
				o = o.Parent;
			}
			this.Name = n;
		}
	}	
	public class AppPersistence {

		public string filePath = "";
		public object [] objectList;
		public AppPersistence(string path,object [] list) {
			// A relative path is resolved against the entry assembly's folder, and its subfolder
			// is created, so "conf/app.xml" becomes "conf/app.xml" under the exe folder; a bare
			// "app.xml" lands in the exe folder itself.
			if(Path.IsPathRooted(path)) {
				filePath = path;
			}else {
				var dirname = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
				var relativepath = Path.GetDirectoryName(path);
				relativepath = Path.Combine(dirname,relativepath);
				Directory.CreateDirectory(relativepath);
				filePath = Path.Combine(relativepath,Path.GetFileName(path));
			}
			objectList = list;
			
		}
		/// <summary>
		/// DTDs are ignored and no resolver is set, so no external entity or DTD is fetched while
		/// stored values are read.
		/// </summary>
		static XmlReader _createSafeReader(TextReader reader) {
			return XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null });
		}
		void _loadControlValue(ControlValue controlvalue) {
			if(controlvalue == null) {
				return;
			}
			foreach (object item in objectList) {
				// IsSubclassOf excludes Control itself, and the switch matches exact type names,
				// so a subclass of TextBox with its own name is skipped on both save and load.
				if(item.GetType().IsSubclassOf(typeof(Control))) {
					var c = (Control)item;
					if(controlvalue.ContainsKey(c.Name)) {
						string value = controlvalue[c.Name];
						var itm = c.GetType().Name;
						// The parsing mirrors the save format: "1"/"0" for CheckBox,
						// "True"/"False" for RadioButton. Bad text or an out-of-range TrackBar
						// value throws, and that ends the whole load.
						switch (itm) {
							case "TrackBar":
								((TrackBar)c).Value = int.Parse(value); break;
							case "CheckBox":
								((CheckBox)c).Checked =  int.Parse(value) == 1 ? true : false; break;
							case "TextBox" :
								((TextBox)c).Text = value; break;
							case "NumericUpDown" :
								((NumericUpDown)c).Value = decimal.Parse(value); break;
							case "RadioButton" :
								((RadioButton)c).Checked = bool.Parse(value); break;
							// The first item whose ToString equals the stored text is selected; if
							// nothing matches, including a stored null, the selection is left as
							// it is.
							case "ComboBox" :
								var cb = (ComboBox)c;
								for (int i =0; i < cb.Items.Count; i++) {
									if(cb.Items[i].ToString().Equals(value)) {
										cb.SelectedIndex = i;
										break;
									}
								}
								break;
							case "Label" :
								((Label)c).Text = value;
							break;
							case "TextBar" :
								((TextBar)c).Value = int.Parse(value);
							break;
							case "TextButton" :
								((TextButton)c).Text = value;
							break;
						}						
					}
				} else{
					var itm_ = item.GetType().Name;
					switch (itm_) {
						case "NamedData" :
							NamedData ndata = (NamedData)item;
							if(controlvalue.ContainsKey(ndata.Name)) {
								var reader = new StringReader(controlvalue[ndata.Name]);
								var serializer = new XmlSerializer(ndata.Value.GetType());
								ndata.Value = serializer.Deserialize(_createSafeReader(reader));
								reader.Close();
							}
							break;
						case "FormData" :
							FormData fdata = (FormData)item;
							if(controlvalue.ContainsKey(fdata.Name)) {
								var reader = new StringReader(controlvalue[fdata.Name]);
								var serializer = new XmlSerializer(fdata.Value.GetType());
								fdata.Value = serializer.Deserialize(_createSafeReader(reader));
								reader.Close();
							}
							break;
					}
				}
			}
		}
		ControlValue _saveControlValue() {
			var controlvalue = new ControlValue();
			
			// Keys are written with the indexer, so two items sharing a name keep only the later
			// value.
			foreach (object item in objectList) {
				if(item.GetType().IsSubclassOf(typeof(Control))) {
					var c = (Control)item;
					var itm = c.GetType().Name;
					switch (itm) {
						case "TrackBar":
							var trackbar = (TrackBar)c;
							controlvalue[c.Name] = trackbar.Value.ToString();
						break;
						case "CheckBox":
							var checkbox = (CheckBox)c;
							controlvalue[c.Name] = checkbox.Checked ? "1" : "0";
						break;
						case "TextBox" :
							var textbox = (TextBox)c;
							controlvalue[c.Name] = textbox.Text;
						break;
						case "NumericUpDown" :
							var numericupdown = (NumericUpDown)c;
							controlvalue[c.Name] = numericupdown.Value.ToString();
						break;
						case "RadioButton" :
							var radio = (RadioButton)c;
							controlvalue[c.Name] = radio.Checked.ToString();
						break;
						case "ComboBox" :
							var cb = (ComboBox)c;
							if(cb.SelectedItem != null) {
								controlvalue[c.Name] = cb.SelectedItem.ToString();
							}else {
								// Stores a null value for the key, so the key still exists on load
								// but no item matches it.
								controlvalue[c.Name] = null;
							}
						break;
						case "Label" :
							var label = (Label)c;
							controlvalue[c.Name] = label.Text;
						break;
						case "TextBar" :
							var textbar = (TextBar)c;
							controlvalue[c.Name] = textbar.Value.ToString();
							break;
						case "TextButton" :
							var textbutton = (TextButton)c;
							controlvalue[c.Name] = textbutton.Text;
							break;
					}
				}
				else {
					var itm_ = item.GetType().Name;
					switch (itm_) {
						case "NamedData" :
							NamedData ndata = (NamedData)item;
							// The serializer type comes from the runtime type of Value, so a null
							// Value throws here and save is abandoned.
							var serializer = new XmlSerializer(ndata.Value.GetType());
							var textWriter = new StringWriter();
							serializer.Serialize(textWriter,ndata.Value);
							var sb=textWriter.GetStringBuilder();
							controlvalue[ndata.Name] = sb.ToString();
							textWriter.Close();
							break;
						case "FormData" :
							FormData fdata = (FormData)item;
							var serializer2 = new XmlSerializer(fdata.Value.GetType());
							var textWriter2 = new StringWriter();
							serializer2.Serialize(textWriter2,fdata.Value);
							var sb2=textWriter2.GetStringBuilder();
							controlvalue[fdata.Name] = sb2.ToString();
							textWriter2.Close();
							
							break;
					}
				}
			}
			return controlvalue;
		}
		/// <summary>
		/// A failure is only printed to the console, so the caller gets no sign that nothing was
		/// written.
		/// </summary>
		public void save() {
			try {
				var controlvalue = _saveControlValue();
				var data = new PersistenceData(){controlvalue=controlvalue};
				Misc.SaveXml(filePath,data);
			}
			catch (Exception e) {
				Console.WriteLine("Exception = {0}\r\n{1}",e.Message,e.StackTrace);
			}
		}
		/// <summary>
		/// A missing file does nothing. An exception partway through leaves earlier items restored
		/// and later items unchanged.
		/// </summary>
		public void load() {
			try {
				PersistenceData data = null;
				if(File.Exists(filePath)) {
					data = Misc.LoadXml<PersistenceData>(filePath);
				}
				if(data !=null) {
					_loadControlValue(data.controlvalue);
				}
			}
			catch (Exception e) {
				Console.WriteLine("Exception = {0}\r\n{1}",e.Message,e.StackTrace);
			}
		}
	}

	
}
