/*
 * Provides touch-screen input helpers for Windows Forms: a twelve-key pad that edits a bound text
 * field, panel hosting and back-navigation for child forms, a property holder for rounded buttons,
 * and a signature pad. For the pad, SetupField registers text boxes, and a click on one runs
 * SetField, which picks the field's type and key layout. Button clicks raise OnPadPressed with the
 * key's caption; key input goes through PadPressed and SetNewValue into the input field, and
 * DoAccept copies it back to the bound field. Multi-tap letter entry shares _LastKey and _ChurnKey
 * under ChurnLock with a 500 ms timer. PPCFormStack keeps a static registry of hosted forms and a
 * history array used by NavPrevious.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using GenLib;
using System.Drawing;
using GenLib.Utils;

namespace GenLib.UI
{
		/// <summary>
		/// Twelve-button keypad that edits a bound field as integer, digits, float or multi-tap
		/// text.
		/// </summary>
		public class NumberPad 
		{
			Control _TitleForm;
			Control _InputField;
			Control _TitleField;
			Control _Field;
			string _Type;
			/// <summary>
			/// Maps each original caption ("0"-"9", "*", "#") to its Button, so keys keep the same
			/// names when their visible text changes.
			/// </summary>
			System.Collections.Hashtable _buttons = new System.Collections.Hashtable();
			int _MaxChars = 5;
			/// <summary>
			/// '\n' means no letter is being cycled; keys have spaces and newlines removed, so '\n'
			/// never matches a letter.
			/// </summary>
			char _LastKey = '\n';
			DateTime _LastKeyTime;
			System.Collections.Hashtable _FieldArray = new System.Collections.Hashtable();
			Control _LastButton;
			/// <summary>
			/// True while the 500 ms window after a letter press is open; a press inside it cycles
			/// the last letter instead of adding one.
			/// </summary>
			bool _ChurnKey;
			private static readonly object ChurnLock = new object();
			System.Windows.Forms.Timer _Timer;
			Color _InputColorDef;
			Color _InputColorTmp;

			public delegate void PadPressedDelegate (string text);

			public event PadPressedDelegate OnPadPressed;

			public delegate void PadActivatedDelegate ();

			public event PadActivatedDelegate OnPadActivated;

			public delegate void FieldPressedDelegate ();

			public event FieldPressedDelegate OnFieldPressed;

			public delegate void ColorChangedDelegate ();

			public event ColorChangedDelegate OnColorChanged;

			public NumberPad (Control pcontrol, Control pInputField, Color pInpClrDef, Color pInpClrTmp, Control pTitleField, Font pFont)
			{
				this._InputField = pInputField;
				this._InputColorDef = pInpClrDef;
				this._InputColorTmp = pInpClrTmp;
				this._TitleField = pTitleField;
				int i = 0;
				string[] captions = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "*", "0", "#" };

				// The grid steps by Width/3 and Height/4; the last column and last row get the
				// leftover pixels. For a 100x100 panel the step is 33 by 25, and column 2 starts
				// at x=66 and is 32 wide.
				int widthx = pcontrol.Size.Width / 3 + 1;
				int heightx = pcontrol.Size.Height / 4 + 1;
				int widthr = pcontrol.Size.Width - (widthx - 1) * 3 - 1;
				int heightr = pcontrol.Size.Height - (heightx - 1) * 4 - 1;
				for (; i < captions.Length; i++) {
					Button btn = new Button();
					btn.Font = pFont;
					btn.Text = captions[i];
					btn.Click += this.btn_Click;
					int btnx = i % 3 * (widthx - 1);
					// i / 3 is integer division, so this gives the row 0-3; "*", "0" and "#" fill
					// the last row.
					int btny = (int)Math.Floor (Convert.ToDouble (i / 3)) * (heightx - 1);
					btn.Location = new Point (btnx, btny);
					btn.Size = new Size (widthx + (i % 3 == 2 ? widthr : 0) - 2, heightx + (i > 8 ? heightr : 0) - 2);

					pcontrol.Controls.Add (btn);
					this [captions [i]] = btn;
				}
				// Raises these two buttons above their siblings in z-order.
				this ["7"].BringToFront ();
				this ["0"].BringToFront ();
			}

			/// <summary>
			/// Looks up buttons by original caption; Hashtable returns null for an unknown key,
			/// which the cast passes on as null.
			/// </summary>
			public Button this [string index] {
				get {
					return (Button)_buttons [index];
				}
				set {
					_buttons [index] = value;
				}
			}

			/// <summary>
			/// Finds the key by button reference, so the event carries the original caption (for
			/// example "2") even when the button shows "A B C".
			/// </summary>
			private void btn_Click (object sender, System.EventArgs e)
			{
				if (OnPadPressed!=null) {
					foreach (string key in _buttons.Keys) {
						if (_buttons [key]== sender) {
							OnPadPressed (key);
						}
					}
				}
			}

			public void NumericLayout ()
			{
				this ["*"].Text = ".";
				for (int i = 0; i <= 9; i++) {
					this [i.ToString ()].Text = i.ToString ();
				}
			}

			/// <summary>
			/// Multi-tap layout: PadPressed cycles through the letters shown on each key, and the
			/// key labelled "space" enters a blank.
			/// </summary>
			public void AlphabeticLayout ()
			{
				this ["*"].Text = ".";
				this ["1"].Text = "- # ?";
				this ["2"].Text = "A B C";
				this ["3"].Text = "D E F";
				this ["4"].Text = "G H I";
				this ["5"].Text = "J K L";
				this ["6"].Text = "M N O";
				this ["7"].Text = "P Q R S";
				this ["8"].Text = "T U V";
				this ["9"].Text = "W X Y Z";
				this ["0"].Text = "space";
			}

			public bool Enabled {
				// Only "*" is read, so this reports the whole pad as disabled if a caller has
				// disabled just that key.
				get { return this ["*"].Enabled; }
				set {
					this ["*"].Enabled = value;
					this ["#"].Enabled = value;
					this ["1"].Enabled = value;
					this ["2"].Enabled = value;
					this ["3"].Enabled = value;
					this ["4"].Enabled = value;
					this ["5"].Enabled = value;
					this ["6"].Enabled = value;
					this ["7"].Enabled = value;
					this ["8"].Enabled = value;
					this ["9"].Enabled = value;
					this ["0"].Enabled = value;
				}
			}

			/// <summary>
			/// Only registers the field; activation waits for its Click event, which runs
			/// FieldFocused with the stored title and type.
			/// </summary>
			public void SetupField (Control pTitleForm, string pTitle, TextBox pField, string pType)
			{
				this._TitleForm = pTitleForm;
				pField.Click += this.FieldFocused;
				var TmpField = new string[] { pTitle, pType };
				this._FieldArray [pField] = TmpField;
			}

			public void SetField (string pTitle, Control pField, string pType)
			{
				if (this._TitleField != null) {
					this._TitleField.Text = pTitle;
					this._TitleField.Refresh ();
				}
				// Without a separate input field, the bound field itself receives the edits.
				if (this._InputField != null) {
					this._InputField.Text = pField.Text;
					this._InputField.Refresh ();
				} else {
					this._InputField = pField;
				}
				this._Field = pField;

				// The exact-type test means only a plain TextBox supplies MaxLength; other
				// controls, including TextBox subclasses, get 255.
				if (pField.GetType () == typeof(TextBox)) {
					this._MaxChars = ((TextBox)pField).MaxLength;
				} else {
					this._MaxChars = 255;
				}
				this._Type = pType;
				this._LastKey = '\n';
				this._LastKeyTime = DateTime.MinValue;
				lock (ChurnLock) {
					this._ChurnKey = false;
				}

				// "integer" and "digits" share a layout. Only SetNewValue tells them apart: "007"
				// becomes "7" for integer and stays "007" for digits.
				if (_Type == "integer" || _Type == "digits") {
					NumericLayout ();
					this ["*"].Enabled = false;
					this ["#"].Text = "#";
					this ["#"].Enabled = false;
				}

				if (_Type == "float") {
					NumericLayout ();
					this ["*"].Enabled = true;
					this ["#"].Text = "#";
					this ["#"].Enabled = false;
				}

				// Text mode starts in the numeric layout, and "#" labelled "ABC" is the switch to
				// letters.
				if (_Type == "text") {
					NumericLayout ();
					this ["*"].Enabled = true;
					this ["#"].Enabled = true;
					this ["#"].Text = "ABC";
				}

				if (OnPadActivated!=null) {
					OnPadActivated();
				}
			}

			/// <summary>
			/// Used as the timer's Tick handler and called directly with nulls. It ends the
			/// multi-tap window and restores the input field's colour.
			/// </summary>
			public void ResetButtonHighlight (object pState, System.EventArgs e)
			{
				lock (ChurnLock) {
					this._ChurnKey = false;
					if (_LastButton != null) {
						this._LastButton.ForeColor = this._InputColorDef;
						this._Timer.Enabled = false;
						if (OnColorChanged!=null) {
							OnColorChanged();
						}
					}
				}
			}

			/// <summary>
			/// The argument is not used: the input field, not the pressed button, takes the
			/// temporary colour. Any earlier timer is disposed first, so only one 500 ms window is
			/// pending.
			/// </summary>
			public void SetButtonHighlight (Button pButton)
			{
				if (this._Timer != null) {
					this._Timer.Enabled = false;
					this._Timer.Dispose ();
					this._Timer = null;
				}
				lock (ChurnLock) {
					this._LastButton = this._InputField;
					this._LastButton.ForeColor = this._InputColorTmp;
					this._ChurnKey = true;
					if (OnColorChanged!=null) {
						OnColorChanged();
					}
					this._Timer = new System.Windows.Forms.Timer ();
					this._Timer.Interval = 500;
					this._Timer.Tick += this.ResetButtonHighlight;
					this._Timer.Enabled = true;
					// Lets pending window messages, such as the repaint for the new colour, run
					// before returning.
					Application.DoEvents ();
				}
			}

			/// <summary>
			/// Rejected values are dropped without notice and the field keeps its old text; an
			/// empty value always clears it.
			/// </summary>
			public void SetNewValue (string pValue)
			{
				if (pValue == "") {
					_InputField.Text = "";
					return;
				}
				if (_Type == "integer") {
					try {
						_InputField.Text = int.Parse (pValue).ToString ();
					} catch {
					}
				} else if (_Type == "float") {
					try {
						// A trailing point is kept while typing, so "12." is accepted even though
						// it is not yet a complete number.
						if (pValue.IndexOf (".") == pValue.Length - 1) {
							_InputField.Text = pValue;
						} else {
							float.Parse (pValue); // only raise the error
							if (pValue.IndexOf (".") >= 0) {
								// Allows at most two decimals: "3.14" is shown, "3.141" is
								// ignored.
								if (pValue.Split ('.') [1].Length > 2) {
									return;
								}
							}
							_InputField.Text = pValue;
						}
					} catch {
					}
				} else {
					_InputField.Text = pValue;
				}
			}

			public void ChangeType (string pType)
			{
				_Type = pType;
				_LastKey = '\n';
				_LastKeyTime = DateTime.MinValue;
			}

			public void SetInputField (Control pField)
			{
				this._InputField = pField;
			}

			public string CurrentType { get { return _Type; } }

			/// <summary>
			/// A float entry ending in "." loses the point, so "12." is stored as "12". For empty
			/// text, IndexOf returns -1 and equals Length-1, so the Length test sends it to the
			/// else branch. _Field must have been set by SetField first.
			/// </summary>
			public void DoAccept ()
			{
				ResetButtonHighlight (null, null);
				if (_Type == "float" && _InputField.Text.IndexOf (".") == _InputField.Text.Length - 1 && _InputField.Text.Length > 0) {
					_Field.Text = _InputField.Text.Substring (0, _InputField.Text.Length - 1);
				} else {
					_Field.Text = _InputField.Text;
				}
			}

			/// <summary>
			/// Goes through SetNewValue, so the type rules apply: a float "3.5" becomes "3.", and
			/// that trailing point is kept.
			/// </summary>
			public void DoBackspace ()
			{
				if (_InputField.Text.Length > 0) {
					SetNewValue (_InputField.Text.Substring (0, _InputField.Text.Length - 1));
				}
				ResetButtonHighlight (null, null);
			}

			public void PadPressed (string pKey)
			{
				Button btn = null;
				// "#" toggles the layout. Its label names the mode it switches to: "ABC" while
				// digits are shown, "123" while letters are shown.
				if (pKey == "#") {
					if (this [pKey].Text == "ABC") {
						AlphabeticLayout ();
						this [pKey].Text = "123";
					} else {
						NumericLayout ();
						this [pKey].Text = "ABC";
					}
					return;
				}

				// Applies only if a caller has relabelled "*" as "CLEAR".
				if (pKey == "*" && this [pKey].Text == "CLEAR") {
					_InputField.Text = "";
					return;
				}

				// An input already past the limit ignores every key except "#" and a "CLEAR" key.
				if (_InputField.Text.Length > _MaxChars) {
					return;
				}

				// "*" becomes a decimal point for float and for text in the numeric layout; in
				// integer and digits mode it is disabled.
				if (pKey == "*" && (_Type == "float" || (_Type == "text" && this ["#"].Text == "ABC"))) {
					pKey = ".";
				} else if ((_Type == "text") && (this [pKey].Text == "space")) {
					pKey = " ";
					// Clearing _LastKey means the next letter press starts a new character instead
					// of cycling this one.
					this._LastKey = '\n';
				} else if (_Type == "text" && this ["#"].Text == "123") {
					string keys = this [pKey].Text.ToUpper ();
					keys = keys.Replace (" ", "");
					keys = keys.Replace ("\n", "");
					lock (ChurnLock) {
						// Inside the window, the current letter is replaced by the next letter on
						// the same key. Pressing "A B C" three times gives A, then B, then C, and
						// a fourth press wraps to A. A key without the last letter adds its first
						// letter.
						if (this._ChurnKey) {
							bool match = false;
							for (int i = 0; i < keys.Length; i++) {
								if (keys [i] == this._LastKey) {
									if (i + 1 < keys.Length) {
										this._LastKey = keys [i + 1];
									} else {
										this._LastKey = keys [0];
									}
									match = true;
									break;
								}
							}
							if (match) {
								// The old letter is removed before the length check at the end, so
								// cycling still works when the field is full: 5 chars becomes 4,
								// and the new letter brings it back to 5.
								if (this._InputField.Text.Length > 0) {
									this._InputField.Text = this._InputField.Text.Substring (0, this._InputField.Text.Length - 1);
								}
							} else {
								this._LastKey = keys [0];
							}
						} else {
							this._LastKey = keys [0];
						}
					}
					btn = this [pKey];
					if (this._LastKey != '\n') {
						pKey = this._LastKey.ToString ();
						this._LastKeyTime = DateTime.Now;
					} else {
						return;
					}
				}
				// Letters restart the highlight window; digits, points and spaces leave btn null
				// and do not start one.
				if (_InputField.Text.Length + 1 <= _MaxChars) {
					SetNewValue (_InputField.Text + pKey);
					if (btn != null) { // filling external number pads
						SetButtonHighlight (btn);
					}

				} else {
					ResetButtonHighlight (null, null);
				}

			}


			/// <summary>
			/// Builds a prompt from MaxLength, such as "5 DIGIT NUMBER" for numeric types and "20
			/// CHARACTERS" otherwise.
			/// </summary>
			public void ShowTitle (TextBox ptb, string psType)
			{
				if (this._TitleForm != null) {
					if (psType == "integer" || psType == "float" || psType == "digits") {
						this._TitleForm.Text = ptb.MaxLength.ToString () + " DIGIT NUMBER";
					} else {
						this._TitleForm.Text = ptb.MaxLength.ToString () + " CHARACTERS";
					}
				}
			}

			private void FieldFocused (object sender, System.EventArgs e)
			{
				// The entry stored by SetupField holds the title at index 0 and the type at index
				// 1.
				var txt = ((string[])_FieldArray [sender]) [1];
				ShowTitle ((TextBox)sender, txt);
				SetField (((string[])_FieldArray [sender]) [0], (TextBox)sender, txt);
				if (OnFieldPressed!=null) {
					OnFieldPressed ();
				}
			}


		}



		/// <summary>
		/// Hosts a child form inside a hidden panel placed at (0,0) on the parent; the single-form
		/// constructor uses a height of 279.
		/// </summary>
		public class PPCForm
		{
			private Form _childForm;
			private Panel _panel; 
			private Form _parent;

			public PPCForm (Form parent, Form childForm) {
				this.Initialize (parent, childForm, childForm.Size.Width, 279);
			}

			public PPCForm (Form parent, Form childForm, int pWidth, int pHeight) {
				this.Initialize (parent, childForm, pWidth, pHeight);
			}

			public void Initialize(Form parent, Form childForm, int pWidth, int pHeight)
			{
				this._panel = new Panel ();
				this._panel.Location = new System.Drawing.Point (0, 0);
				this._panel.Size = new System.Drawing.Size (pWidth, pHeight);
				this._panel.Controls.Add (childForm);
				this._panel.Visible = false;
				childForm.Location = new System.Drawing.Point (0, 0);
				// On Windows CE the child loses its caption, control box and border so that it
				// fills the panel.
				if (System.Environment.OSVersion.Platform.ToString () == "WinCE") {
					childForm.ControlBox = false;
					childForm.Text = "";
					childForm.FormBorderStyle = FormBorderStyle.None;
				}
				this._childForm = childForm;
				// When the child is deactivated the pair hides itself and raises Deactivate.
				this._childForm.Deactivate += this.childForm_Deactivate;
				parent.Controls.Add (this._panel);
				if (this._parent != null) {
					this._parent = parent;
				}
			}

			public Form ChildForm {
				get { 
					return this._childForm;
				}
			}

			public delegate void DeactivateDelegate ();

			public event DeactivateDelegate Deactivate;

			/// <summary>
			/// Shows or hides the panel and the child together. Exceptions are swallowed, and a
			/// shown panel is raised above its siblings.
			/// </summary>
			public bool Visible {
				get { 
					return this._panel.Visible;
				}
				set { 
					bool NewValue = value;
					try {
						this._panel.Visible = NewValue;
						this._childForm.Visible = NewValue;
					} catch {
					}
					if (NewValue) {
						try {
							this._panel.BringToFront ();
						} catch {
						}
					}
				}
			}

			private void childForm_Deactivate (object sender, System.EventArgs e)
			{
				this.Visible = false;
				if (Deactivate!=null) {
					Deactivate();
				}
			}
		}

		/// <summary>
		/// Static registry of hosted forms by module name, with a history array for back
		/// navigation.
		/// </summary>
		public class PPCFormStack
		{
			static System.Collections.Hashtable _htForm = new System.Collections.Hashtable ();
			/// <summary>
			/// Created on the first ShowForm, sized to the number of forms loaded at that moment.
			/// </summary>
			static string[] navstack = null;
			static int navsize = 0;

			public static bool Empty {
				get {
					return _htForm.Count==0;
				}
			}

			public static void LoadModule (Form pfParent, string psModule, Form pForm)
			{
				// Loading the same name again replaces the earlier entry.
				_htForm [psModule] = new PPCForm (pfParent, pForm);
			}

			public static void HideAll ()
			{
				foreach (string k in _htForm.Keys) {
					PPCForm aForm = (PPCForm)_htForm [k];
					aForm.Visible = false;
				}
			}

			public static Form GetForm (string pFormName)
			{
				// An unknown name gives null from the Hashtable, so the cast succeeds and reading
				// ChildForm throws NullReferenceException.
				return ((PPCForm)_htForm [pFormName]).ChildForm;
			}

			/// <summary>
			/// Showing a page already in the history cuts the history back to it. With A,B,C,
			/// showing A sets navsize to 1; a new page is appended. The scan counts every array
			/// slot, so a page is appended only while navsize is less than the array length.
			/// </summary>
			private static void NavStackUpdate (string pFormName)
			{
				int nb = 0;
				if (navstack == null) {
					navstack = new string[_htForm.Count];
				}
				if (navsize > 0) {
					foreach (var f in navstack) {
						nb++;
						// Slots past navsize are stale pages left by back navigation.
						if ((pFormName == f) && nb <= navsize) {
							navsize = nb;
							return;
						}
					}
				}
				if ((navsize != nb) || (navsize == 0)) {
					navstack [navsize++] = pFormName;
				}
			}

			public static bool NavPrevious ()
			{
				if (navsize > 1) {
					try {
						// This goes back two because ShowForm pushes the target again. For a stack
						// A,B,C of size 3: size becomes 1, then showing B pushes it again at
						// position 2, so the size is 2.
						navsize -= 2;
						ShowForm (navstack [navsize]);
					} catch (Exception) {
						return false;
					}
					return true;
				} else {
					return false;
				}
			}

			/// <summary>
			/// Every show, including one made by NavPrevious, updates the history before the form
			/// is made visible.
			/// </summary>
			public static Form ShowForm (string formName)
			{
				NavStackUpdate (formName);

				PPCForm aForm = (PPCForm)_htForm [formName];
				aForm.Visible = true;
				return aForm.ChildForm;
			}

			public static void HideForm (string formName)
			{
				PPCForm aForm = (PPCForm)_htForm [formName];
				aForm.Visible = false;
			}
		}

		/// <summary>
		/// Holds size, corner radii, outline and top/bottom colours for a rounded button; the
		/// defaults are 200 by 50 with 5-pixel radii.
		/// </summary>
		class RoundButtonRenderer
		{
			int m_width = 200; //default width
			int m_height = 50;//default height
			int m_topLeftRad = 5;
			int m_topRightRad = 5;
			int m_bottomLeftRad = 5;
			int m_bottomRightRad = 5;
			Color m_outlineColor;
			int m_outlineWidth;
			bool m_hasOutline;
			Color m_topColor, m_bottomColor;

			public int Width {
				get { return m_width; }
				set { m_width = value; }
			}

			public int Height {
				get { return m_height; }
				set { m_height = value; }
			}

			public int TopLeftRad {
				get { return m_topLeftRad; }
				set { m_topLeftRad = value; }
			}

			public int TopRightRad {
				get { return m_topRightRad; }
				set { m_topRightRad = value; }
			}

			public int BottomLeftRad {
				get { return m_bottomLeftRad; }
				set { m_bottomLeftRad = value; }
			}

			public int BottomRightRad {
				get { return m_bottomRightRad; }
				set { m_bottomRightRad = value; }
			}

			public Color OutlineColor {
				get { return m_outlineColor; }
				set { m_outlineColor = value; }
			}

			public int OutlineWidth {
				get { return m_outlineWidth; }
				set { m_outlineWidth = value; }
			}

			public bool HasOutline {
				get { return m_hasOutline; }
				set { m_hasOutline = value; }
			}

			public Color TopColor {
				get { return m_topColor; }
				set { m_topColor = value; }
			}

			public Color BottomColor {
				get { return m_bottomColor; }
				set { m_bottomColor = value; }
			}

			public void Draw (Graphics g)
			{

			}


		}

	/// <summary>
	/// Captures pen strokes into an offscreen bitmap and keeps each stroke as a Point array so that
	/// it can be serialized and redrawn.
	/// </summary>
	public class Signature : Control
	{
		private Pen _pen = new Pen(Color.Black);
		private ArrayList _lines = new ArrayList();
		private ArrayList _points = new ArrayList();
		private Bitmap _bmp;
		private Graphics _graphics;
		private Point _lastPoint = new Point(0,0);
		private bool _collectPoints;

		public event EventHandler SignatureUpdate;

		public ArrayList Lines {
			get{ return _lines; }
		}

		/// <summary>
		/// Expects strokes separated by 'L'. Each point is four characters, two per coordinate read
		/// by General.FromHex, so an eight-character stroke yields two points and leftover
		/// characters are ignored.
		/// </summary>
		public void UnserializeLines (string serlines)
		{
			// Clearing first rebuilds the bitmap, so _graphics exists for the redraw below.
			this.Clear ();
			if (serlines == "") {
				return;
			}
			string[] alines = serlines.Split ('L');
			_lines = new ArrayList ();
			foreach (string line in alines) {
				Point[] apoints = new Point[line.Length / 4];
				for (int j = 0; j < apoints.Length; j++) {
					apoints [j] = new Point (General.FromHex (line.Substring (j * 4, 2)), General.FromHex (line.Substring (j * 4 + 2, 2)));
				}

				Point p = new Point (-1, -1);
				foreach (Point point in apoints) {
					if (p.X != -1 && p.Y != -1)
						_graphics.DrawLine (this._pen, p.X, p.Y, point.X, point.Y);
					p = point;
				}
				_lines.Add (apoints);
			}
		}

		/// <summary>
		/// Writes the inverse of UnserializeLines. A point with a negative coordinate ends that
		/// stroke's output, and strokes are joined with 'L'.
		/// </summary>
		public string SerializeLines ()
		{
			string res = "";

			foreach (Point[] apoints in _lines) {
				string line = "";
				foreach (Point apoint in apoints) {
					if (apoint.X < 0 || apoint.Y < 0) {
						break;
					}
					line = line + General.ToHex (apoint.X) + General.ToHex (apoint.Y);
				}
				res = res + (res != "" ? "L" : "") + line;
			}

			return res;
		}

		/// <summary>
		/// A size change rebuilds the bitmap with only the background image; _lines is kept but not
		/// redrawn.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			CreateGdiObjects();
			e.Graphics.DrawImage(_bmp, 0, 0);
		}

		/// <summary>
		/// Left empty so the background is not painted over before the bitmap is drawn.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			// A second mouse-down while a stroke is open is ignored.
			if(!_collectPoints)
			{
				_collectPoints = true;

				_lastPoint.X = e.X;
				_lastPoint.Y = e.Y;

				_points.Clear ();
				// Point is a struct, so the list stores a copy and later changes to _lastPoint do
				// not alter it.
				_points.Add (_lastPoint);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if(_collectPoints)
			{
				_collectPoints = false;

				// Copies the collected points into a fixed array, the form that SerializeLines and
				// UnserializeLines use.
				Point[] apoints = new Point[_points.Count];
				for(int i = 0; i != _points.Count; ++i)
				{
					Point p = (Point)_points[i];
					apoints[i].X = p.X;
					apoints[i].Y = p.Y;
				}
				_lines.Add (apoints);
				_points.Clear ();
				RaiseSignatureUpdateEvent ();
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if(_collectPoints)
			{
				// A negative coordinate means the pointer left across the top or left edge; the
				// stroke is ended and that point is dropped.
				if(e.X < 0 || e.Y < 0)
				{
					OnMouseUp (e);
					return;
				}
				_points.Add (new Point (e.X, e.Y));
				// Draws straight into the offscreen bitmap; Invalidate then repaints the control
				// from it.
				_graphics.DrawLine(_pen,_lastPoint.X,_lastPoint.Y,e.X,e.Y);

				_lastPoint.X = e.X;
				_lastPoint.Y = e.Y;

				Invalidate();
			}
		}

		public void Clear()
		{
			_lines.Clear ();
			this.InitMemoryBitmap ();
			Invalidate();
		}

		private void CreateGdiObjects() {
			if ((null == _bmp) || (_bmp.Width != Width) || (_bmp.Height != Height)) {
				this.InitMemoryBitmap ();
			}
		}

		/// <summary>
		/// Disposes the old bitmap and graphics, then paints SignHere.png from General.CodePath,
		/// stretched to the client area, as the background.
		/// </summary>
		private void InitMemoryBitmap() {
			if (_graphics != null) _graphics.Dispose();
			if (_bmp != null) _bmp.Dispose();
			_bmp = new Bitmap(Width, Height);
			_graphics = Graphics.FromImage(_bmp);
			using (Image img = new Bitmap(General.CodePath + "SignHere.png"))
			{
				_graphics.DrawImage (img, ClientRectangle);
			}
		}

		private void RaiseSignatureUpdateEvent() {
			if (SignatureUpdate != null) {
				SignatureUpdate(this, EventArgs.Empty);
			}
		}
	}
}
