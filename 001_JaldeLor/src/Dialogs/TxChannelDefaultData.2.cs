/*
 * Builds a dialog for viewing and editing the default transmit data of each EEP assigned to a
 * device. On load it creates one tab for each EEP that has a transmit channel, and each tab holds
 * a FieldsDataContainer panel with one row per field: a name label, a numeric text box and a range
 * label. Each text box reads and writes its field as a bit slice of the channel's TXchannelData
 * bytes, so an edit changes the settings object in place. The panel's restore button copies the
 * default bytes into that same array and then has every box re-read its value.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Resources;
using JaldeLor.Model;
using JaldeLor.Properties;

namespace JaldeLor.Dialogs
{
	public class TxChannelDefaultData : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Device whose EEP list supplies the tabs; it is set before InitializeComponent, and Load
		/// reads it later.
		/// </summary>
		SettingDevice_v2 device;

		public TxChannelDefaultData(SettingDevice_v2 device)
		{
			this.device = device;


			//
			// Necesario para admitir el Diseñador de Windows Forms
			//
			InitializeComponent();

			this.Icon = Constants.GetFormIco();
		}

		/// <summary>
		/// Limpiar los recursos que se estén utilizando.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Código generado por el Diseñador de Windows Forms
		/// <summary>
		/// Método necesario para admitir el Diseñador. No se puede modificar
		/// el contenido de este método con el editor de código.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TxChannelDefaultData));
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.tabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			resources.ApplyResources (this.tabControl1, "tabControl1");
			this.tabControl1.Controls.Add (this.tabPage1);
			this.tabControl1.Controls.Add (this.tabPage2);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			// 
			// tabPage1
			// 
			resources.ApplyResources (this.tabPage1, "tabPage1");
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.UseVisualStyleBackColor = true;
			// 
			// tabPage2
			// 
			resources.ApplyResources (this.tabPage2, "tabPage2");
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.UseVisualStyleBackColor = true;
			// 
			// TxChannelDefaultData
			// 
			resources.ApplyResources (this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add (this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TxChannelDefaultData";
			this.FormClosing  += new System.Windows.Forms.FormClosingEventHandler (this.TxChannelDefaultData_FormClosing);
			this.Load  += new System.EventHandler (this.TxChannelDefaultData_Load);
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		private void TxChannelDefaultData_Load(object sender, EventArgs e)
		{
			this.Text = Resources.ResourceManager.GetString("initialData");

			// Removes the two tabs added by the designer, so only the tabs built from the device
			// are shown.
			tabControl1.TabPages.Clear();
			TabPage tb;
			
			// Recorremos la lista de EEP 'asignados', y construimos x tabs...

			foreach(SettingEEP_v2 EEP in device.listOfEEPs_v2.Values)
			{
				// EEPs without a transmit channel get no tab.
				if(EEP.txChannel_v2 != null)
				{

					tb = new TabPage();
					tb.AutoScroll = true;

					string rorg = "";
					string func = "";
					string type = "";
					try
					{
						// Each code is written as uppercase hex and padded to two digits, so rorg
						// 0xA5, func 2 and type 5 give the tab title "{A5-02-05}". If formatting
						// fails, the affected parts stay empty.
						rorg = String.Format("{0:X}", EEP.rorg);
						if(rorg.Length < 2)
							rorg = "0" + rorg;
						func = String.Format("{0:X}", EEP.func);
						if(func.Length < 2)
							func = "0" + func;
						type = String.Format("{0:X}", EEP.type);
						if(type.Length < 2)
							type = "0" + type;
						
					}
					catch(Exception)
					{
						
					}

					tb.Text += "{" + rorg +"-" + func +"-" + type  +"}";

					FieldsDataContainer containerData = new FieldsDataContainer(EEP.txChannel_v2);
					tb.Controls.Add(containerData);
					tabControl1.TabPages.Add(tb);

				}
			}


		}

		private void TxChannelDefaultData_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Gives focus to the first top-level control and stops. Moving focus this way raises
			// Leave on a text box that still has focus, and its Leave handler stores the typed
			// value before the form closes.
			foreach ( Control control in this.Controls )
			{ 
				control.Focus();
				break;
			}
		}

		
		/// <summary>
		/// Panel controlador de datos Rx de cada una de las tab
		/// </summary>
		public class FieldsDataContainer : Panel
		{
			/// <summary>
			/// Channel whose fields, data bytes and com objects this panel shows and edits.
			/// </summary>
			SettingChannel_v2 txChannel;

			
			public FieldsDataContainer(SettingChannel_v2 txChannel)
			{

				this.txChannel = txChannel;
				this.AutoSize = true;
				this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
				this.AutoScroll = true;
				
				fillWithItems();
			}

			public void fillWithItems()
			{
	
				// Rebuilds the panel from scratch, so calling it again does not add duplicate
				// rows.
				this.Controls.Clear();
				Control lastLabel = new Control();
				Control lastTextBox = new Control();

				 // Zero-sized placeholders at y=5 give the first row a y of 10. Each later row is
				 // placed 5 px below the previous label.
				 lastLabel.Location = new Point(0,5);
				lastLabel.Width = 0;
				lastLabel.Height = 0;

				lastTextBox.Location = new Point(0,5);
				lastTextBox.Width = 0;
				lastTextBox.Height = 0;
				
				// no hay campos configurados
				if( txChannel.listOfFields_v2 == null || txChannel.listOfFields_v2.Count == 0 )
				{
					Label label = new Label();
					label.AutoSize = true;
					label.Text = Resources.ResourceManager.GetString("listOfFields");
					label.Text += Resources.ResourceManager.GetString("listOfFields2").Replace("{#}", "\n" );
					label.Enabled = false;
					label.Location = new Point(30,30);
					this.Controls.Add(label);
				}
				// hay algún campo configurado
				else
				{
					foreach(SettingEEPField_v2 fieldEEP in txChannel.listOfFields_v2.Values)
					{
						// Fields named "LRN Bit" or "LRN bit" in any translation get no row.
						if(fieldEEP.get_name_MLT().isTextOfAnyTranslation("LRN Bit") || fieldEEP.get_name_MLT().isTextOfAnyTranslation("LRN bit"))
						{
							//no mostramos el bit LRM
							continue;
						}
						bool controlled = this.isUsedByAnyComObject(fieldEEP);
						// Each row goes left to right: the label at the row's x, then the text box
						// at the label's right edge, then the range label at the text box's right
						// edge. These x values are only provisional, because the column pass below
						// moves them.
						Point pLabel = new Point(lastLabel.Location.X,   lastLabel.Location.Y    + lastLabel.Height +5 );

						FieldDataText fieldDataLabel = new FieldDataText(fieldEEP, pLabel, !controlled );
						this.Controls.Add(fieldDataLabel);
						lastLabel =fieldDataLabel;

						Point pTxtBox = new Point(fieldDataLabel.Location.X   +  fieldDataLabel.Width, fieldDataLabel.Location.Y);
						FieldDataTextBox fieldDataTextBox = new FieldDataTextBox(txChannel, fieldEEP,txChannel.TXchannelData,txChannel.defaultTXchannelData,pTxtBox);
						this.Controls.Add(fieldDataTextBox);
						lastTextBox = fieldDataTextBox;

						Point pAux = new Point(fieldDataTextBox.Location.X   +  fieldDataTextBox.Width, fieldDataTextBox.Location.Y );
						FieldDataTextAux fieldDataiTextAux = new FieldDataTextAux(fieldEEP, pAux);
						this.Controls.Add(fieldDataiTextAux);

						
						// Moves the label and the range label down 3 px so they line up with the
						// text in the box.
						fieldDataLabel.Location = new Point(fieldDataLabel.Location.X	 , fieldDataLabel.Location.Y+3);
						fieldDataiTextAux.Location = new Point(fieldDataiTextAux.Location.X	 , fieldDataiTextAux.Location.Y+3);

					}

					//restore initial values button desboard

					Point pRestoreButton = new Point(lastTextBox.Location.X +lastTextBox.Width ,  lastTextBox.Location.Y+  lastTextBox.Height +10);
					RestoreButton restButton = new RestoreButton(txChannel.TXchannelData,txChannel.defaultTXchannelData, this, pRestoreButton);
					this.Controls.Add(restButton);
					
					Label labelInfo = new Label();
					// A fixed width of 352 with centered text stretches the label across the
					// panel.
					labelInfo.AutoSize = false; // tons no lo centra el texto
					labelInfo.Width = 352;
					labelInfo.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
					labelInfo.Text = Resources.ResourceManager.GetString("dataFieldControlled");
					Point pleb = new Point(0,  restButton.Location.Y    +restButton.Height +5 );
					labelInfo.Location = pleb;
					this.Controls.Add(labelInfo);
					
					LinkLabel labelLink = new LinkLabel();
					labelLink.Name = "eeplinkLabel";
					labelLink.Text = Resources.ResourceManager.GetString("downEsp");
					labelLink.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
					labelLink.AutoSize = false;
					labelLink.Width = 352;
					labelLink.TabStop = true;
					Point pleb2 = new Point(0,  labelInfo.Location.Y    +labelInfo.Height +5 );
					labelLink.Location = pleb2;
					labelLink.LinkClicked += new LinkLabelLinkClickedEventHandler(this.eeplinkLabel_LinkClicked);
					this.Controls.Add(labelLink);


					
					FieldDataTextBox fatChild = null;
					// Column x for the text boxes. It is the larger of 200 and the right-most
					// box's x, and because each box starts where its label ends, the widest label
					// decides it. For example, a 230 px label gives kkk=230.
					int kkk = 200; // mínimo ancho
					foreach(object o in this.Controls) //la columna de campos + ancha x si hay un campo muy largo
					{
						Control uicontrol = (Control)o;
						if(uicontrol is FieldDataTextBox)
						{
							if(fatChild == null )
								fatChild =   (FieldDataTextBox)  uicontrol;
							else if (fatChild.Location.X < uicontrol.Location.X)
								fatChild =   (FieldDataTextBox)  uicontrol;
						}
					}
					if(fatChild  != null)
					{
						if(fatChild.Location.X > kkk)
							kkk = fatChild.Location.X;
					}

					foreach(object o in this.Controls)
					{
						Control uicontrol   = (Control)o;
						Point pp1 = new Point(0,0);
						if (uicontrol is FieldDataText )
						{
							pp1.Y = uicontrol.Location.Y;
							// Labels are right-aligned so they end at kkk, boxes start at kkk, and
							// range labels start at kkk+60, the width of a box. The restore button
							// is centered on x=180.
							pp1.X = kkk- uicontrol.Width;
							uicontrol.Location = pp1;
						}
						else if (uicontrol is FieldDataTextBox )
						{
							pp1.Y = uicontrol.Location.Y;
							pp1.X = kkk;
							uicontrol.Location = pp1;
						}
						else if (uicontrol is FieldDataTextAux )
						{
							pp1.Y = uicontrol.Location.Y;
							pp1.X =  kkk+60;
							uicontrol.Location = pp1;
						}
						else if (uicontrol is RestoreButton )
						{
							pp1.Y = uicontrol.Location.Y;
							pp1.X =   180 - uicontrol.Width / 2 ;
							uicontrol.Location = pp1;
						}
					}
				}
			}

			void eeplinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
			{
				// Opens the channel settings' eepURL through the shell.
				System.Diagnostics.Process.Start(txChannel.settings.eepURL);
			}

			/// <summary>
			/// Returns true when an active com object's conversion points at a field with the same
			/// index. Inactive com objects are ignored. The result decides whether the label gets
			/// the "(*)" marker.
			/// </summary>
			public bool isUsedByAnyComObject(SettingEEPField_v2 eepField)
			{
				bool isUsedByAnyComObject = false;
				SettingConversion config_conversion;
				foreach(SettingComObj_v2 comObj in txChannel.listOf_comObjs_v2.Values)
				{
					if(comObj.isActive())
					{
						config_conversion = comObj.get_conversion();
						if(config_conversion.eepField.index == eepField.index)
						{
							isUsedByAnyComObject = true;
							break;
						}
				
					}
				}
				return isUsedByAnyComObject;

			}
			
			/// <summary>
			/// actualiza el valor de la textbox exponiendo el valor real
			/// </summary>
			public void updateItems()
			{
				// Called by the restore button after the bytes have been replaced. Each box
				// re-reads its field from the shared data array.
				foreach(object o in this.Controls)
				{
					Control uicontrol = (Control)o;
					if(uicontrol is FieldDataTextBox)
					{	
						FieldDataTextBox ftb = (FieldDataTextBox) uicontrol;
						ftb.updateText();
				
					}
				}
			}

			/// <summary>
			/// 
			/// Clases que representan la dataGrid customizada
			/// 
			/// </summary>
			public class FieldDataText : Label
			{
				SettingEEPField_v2 eepField;

				public FieldDataText(SettingEEPField_v2 eepField, Point location, bool isNotControlledByAnyComObject)
				{
					this.eepField = eepField;
					
					this.AutoSize = true;

					this.Location = location;
					
					string cont = "";
					// The "(*)" marker goes on fields that no active com object uses.
					if(isNotControlledByAnyComObject)
						cont = "(*)";

					this.Text =    eepField.get_name(Constants.lang) + cont +":";
				}
			}

			public class FieldDataTextBox : TextBox
			{
				/// <summary>
				/// The channel's rorg decides the bit offset. The current and default data objects
				/// are shared with the other boxes and with the restore button, so writes are seen
				/// by all of them.
				/// </summary>
				SettingChannel_v2 txChannel;
				SettingEEPField_v2 eepField;
				SettingTXchannelData currTxChannelData;
				SettingTXchannelData defaultTxChannelData;

				public FieldDataTextBox(SettingChannel_v2 txChannel,SettingEEPField_v2 eepField, SettingTXchannelData currTxChannelData, SettingTXchannelData defaultTxChannelData,   Point location)
				{
					this.txChannel = txChannel;
					this.eepField = eepField;
					this.currTxChannelData = currTxChannelData;
					this.defaultTxChannelData = defaultTxChannelData;

					this.AutoSize = false;
					this.Width = 60;

					this.Location = location;

					this.TextAlign = HorizontalAlignment.Center;
					
					updateText();

					this.KeyPress  += new KeyPressEventHandler(FieldDataTextBox_KeyPress);

					this.Leave+= new System.EventHandler (this.FieldDataTextBox_Leave);

				}
				
				public void updateText()
				{
					Text = "" + getTargetVal();
				}

				/// <summary>
				/// Builds a 32-bit word from data, with data[k] shifted by 8k, so data[3] is the
				/// top byte. It then shifts the field down and masks it to size bits. Example: with
				/// field offset 4 and size 3, the word is shifted right by 32-4-3=25 and masked
				/// with 7, which yields a value from 0 to 7.
				/// </summary>
				public int getTargetVal()
				{

					int offset = 0;
					// For rorg 0xD5 or 0xF6 the offset is increased by 24, which puts the field in
					// the lowest byte of the word.
					if( txChannel.eep.rorg == 0xD5 || txChannel.eep.rorg == 0xF6)
						offset = 24;

					uint data = 0;
					for(int i = 0; i< currTxChannelData.data.Length;i++)
					{
						data += ((uint)currTxChannelData.data[3-i])<<(8*(3-i));
					}
					
					data >>= 32-(eepField.offset+offset)-eepField.size;
					// uint.MaxValue shifted left by size, then subtracted from uint.MaxValue,
					// leaves the low size bits set. Size 3 gives 7.
					uint borradorDerechas = (uint.MaxValue & (uint.MaxValue << eepField.size));
					uint borradorIzquierdas = uint.MaxValue- borradorDerechas;
					data &=  borradorIzquierdas ;

					// ese ar!tmetico es lo q lia el cambio de 4 bytes a int

					return (int)data;

				}
				
				/// <summary>
				/// Clamps val to the range 0 to 2^size-1, clears the field's bits in the word, ORs
				/// in the shifted value and writes the four bytes back into data in place. Example:
				/// for a 3-bit field, 300 is stored as 7 and -5 as 0, and all other bits keep their
				/// values.
				/// </summary>
				public void setTargetVal(int val)
				{
					

					int offset = 0;
					if( txChannel.eep.rorg == 0xD5 || txChannel.eep.rorg == 0xF6)
						offset = 24;

					uint borradorDerechas = (uint.MaxValue & (uint.MaxValue << eepField.size));
					uint borradorIzquierdas = uint.MaxValue - borradorDerechas;
					// borradorMask has ones exactly on the field's bits in the word. borradorMaskP
					// is its complement and keeps every other bit.
					uint borradorMask = borradorIzquierdas << 32-(eepField.offset+ offset)-eepField.size;
					uint borradorMaskP = uint.MaxValue-borradorMask;
					
					uint data = 0;
					for(int i = 0; i< currTxChannelData.data.Length;i++)
					{
						data += ((uint)currTxChannelData.data[3-i])<<(8*(3-i));
					}

					data &= borradorMaskP;

					// ese ar!tmico es lo q lia el cambio de 4 bytes a int
					uint valuue;
					if(val < 0)
						valuue  = 0;
					else if(val > borradorIzquierdas)
						valuue  = borradorIzquierdas ;
					else 
						valuue = (uint)val;

					valuue = valuue << 32-(eepField.offset+ offset)-eepField.size;
					valuue &=   borradorMask;
					
					data +=valuue;

					// Splits the word back into bytes in the same order used to read it, so
					// data[k] receives bits 8k to 8k+7.
					for(int i = 0; i< currTxChannelData.data.Length;i++)
					{
						uint mask =data >>  8*(3-i);
						currTxChannelData.data[3-i] = (byte) ( mask   &  0xFF) ;
					}
					
				
				}



				#region privados
				void FieldDataTextBox_Leave(object sender, System.EventArgs e)
				{
					FieldDataTextBox text = (FieldDataTextBox) sender;
					FieldDataTextBox_checkText(text);
				}

				void FieldDataTextBox_KeyPress(object sender, KeyPressEventArgs e)
				{
					FieldDataTextBox text = (FieldDataTextBox) sender;
					
					// Only control keys, digits, '.' and '-' are let through. Enter commits at
					// once, just as leaving the box does.
					if (!Char.IsControl(e.KeyChar) && !Char.IsDigit(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != '-')
							e.Handled = true;
					else if(e.KeyChar.Equals('\r'))
						FieldDataTextBox_checkText(text);
				}

				/// <summary>
				/// Parses the text as a double, clamps it to the int range, truncates it and writes
				/// it only if it differs from the stored value. The box is always rewritten from
				/// the stored value, so unparsable text is replaced by the old value and an
				/// out-of-range value by its clamped form.
				/// </summary>
				void FieldDataTextBox_checkText(FieldDataTextBox textBox1)
				{
				
					double val;

					if ( double.TryParse(textBox1.Text, out val) )
					{
						int val2;
						if(val > int.MaxValue) 
							val2  = int.MaxValue;
						else if(val < int.MinValue)
							val2  = int.MinValue;
						else 
							val2 = (int) val;

						if(!textBox1.getTargetVal().Equals(   val2))
						{
							this.setTargetVal(val2);
						}	
					}
					this.updateText();
				}

				#endregion
			}

			public class FieldDataTextAux : Label
			{
				SettingEEPField_v2 eepField;

				public FieldDataTextAux(SettingEEPField_v2 eepField, Point location)
				{
					this.eepField = eepField;
					
					this.AutoSize = true;

					this.Location = location;

					this.Enabled = false;

					
					int mini = 0;
					// Shows the field's allowed range as 0 to 2^size-1, for example "[0..7]" when
					// size is 3. The label is disabled, so it appears greyed.
					double maxi = Math.Pow(2,eepField.size)-1;

					this.Text = "[" + mini + ".." + maxi + "]";
				}
			}

			public class RestoreButton : Button
			{

				SettingTXchannelData currTxChannelData;
				SettingTXchannelData defaultTxChannelData;
				FieldsDataContainer thisContainer;

				public RestoreButton( SettingTXchannelData currTxChannelData, SettingTXchannelData defaultTxChannelData, FieldsDataContainer thisContainer ,Point location)
				{

					this.currTxChannelData = currTxChannelData;
					this.defaultTxChannelData = defaultTxChannelData;
					this.thisContainer = thisContainer;

					this.Location = location;

					this.Text = Resources.ResourceManager.GetString("restoreDefault");

					this.AutoSize = true;

					this.AutoSizeMode = AutoSizeMode.GrowAndShrink;

					this.Click += new System.EventHandler(this.RestoreButton_Click);
	
					
				}
				
				private void RestoreButton_Click(object sender, EventArgs e)
				{
					
					// Copies element by element into the existing current array rather than
					// replacing it, because the text boxes keep references to the same data
					// object.
					for(int i = 0; i< currTxChannelData.data.Length;i++)
					{
						this.currTxChannelData.data[i] = this.defaultTxChannelData.data[i];
					}

					this.thisContainer.updateItems();
				}

			}
		}
	}
}
