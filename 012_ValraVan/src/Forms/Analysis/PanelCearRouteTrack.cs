/*
 * Binds one track's clear-route export values to a column of text boxes, two owner-drawn combo
 * boxes and icon panels. The parent calls Show with this track's index and the analysis
 * parameters. Show fills the combo boxes from the parent's lists, then fills the boxes from the
 * per-track string arrays or, for a level-2 node, from the section's track data. Combo changes are
 * written back to the same arrays at once, and text is written back on Leave only after it parses.
 * TextChanged only refreshes icons, and every array access uses _myIndex, so Show must run before
 * the handlers fire.
 */
using ZalvaVia;
using SiReferences;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Brimeto.Rw.Core.Track;


namespace ValraVan.Forms.Analysis
{
    public class PanelCearRouteTrack : UserControl
    {
        /// <summary>
        /// Position of this track in the per-track parameter arrays and in the section's TrackSet.
        /// It stays -1 until Show, and while it is negative UpdateLeftRightRailValues and
        /// EnaDisaExtension return without doing anything.
        /// </summary>
        private int                           _myIndex;
        /// <summary>
        /// Supplies the selected Node (its Level and a ClassSection in its Tag), the Tracklist and
        /// FixatyList behind the combo boxes, and SetOutputFileName.
        /// </summary>
        private PanelModifyClearRouteParameters _parentPanel;
        /// <summary>
        /// First clear-route entry of the parameters given to Show. Its arrays hold every track's
        /// values side by side, and this panel reads and writes only the slot at _myIndex.
        /// </summary>
        private AnalysisParameterClearRoute   _parametersClearRoute;
        private IContainer                    components;
        private Label                         labelLSPDim, labelVRADim, labelRADDim;
        private TextBox                       textBoxLSP, textBoxVRA, textBoxRAD;
        private ComboBox                      comboBoxID;
        private Label                         labelTrack, labelRmJDim, labelRpJDim, labelCpJDim, labelCmJDim, labelLRX, labelLRY, labelRRY, labelRRX;
        private TextBox                       textBoxRmJ, textBoxRpJ, textBoxCpJ, textBoxCmJ, textBoxLeftRailX, textBoxLeftRailY, textBoxRightRailY, textBoxRightRailX;
        private ComboBox                      comboBoxTTT;
        private Panel                         panelRAD, panelRmJ, panelRpJ, panelCmJ, panelCpJ, panelVRA;
        private ImageList                     imageList1;

        /// <summary>
        /// The panel is not bound to any track until Show sets a real index.
        /// </summary>
        public PanelCearRouteTrack()
        {
            InitializeComponent();

            _myIndex = -1;
        }

        /// <summary>
        /// The label counts from one, so myIx 0 is shown as "Track1". Every value below is read
        /// from or written to slot myIx of the parameter arrays.
        /// </summary>
        public void Show(PanelModifyClearRouteParameters parent, int myIx, AnalysisParameters pars)
        {
            _parentPanel             = parent;
            _parametersClearRoute    = pars.ClearRouteList[0];
            _myIndex                 = myIx;
            labelTrack.Text          = @"Track" + (myIx + 1);

            // The combo items are rebuilt before an index is selected, so the stored index must
            // lie inside the parent's current list.
            SetComboBoxId(comboBoxID);
            // Setting SelectedIndex raises comboBoxID_SelectedIndexChanged, which stores the same
            // index back and rebuilds the parent's output file name. That is why _myIndex is
            // assigned above this line.
            comboBoxID.SelectedIndex = _parametersClearRoute.ExportID[_myIndex];

            SetComboBoxTtt(comboBoxTTT);
            comboBoxTTT.SelectedIndex = _parametersClearRoute.ExportTTT[_myIndex];

            // This value has no section source, so it comes only from the stored string in both
            // branches below.
            textBoxLSP.Text = _parametersClearRoute.ExportLSP[_myIndex];

            //Depending on the selected node, update or clear the parameters
            if (parent.Node.Level == 1)
            {
                // At level 1 there is no single section to read from. The boxes are blanked and
                // locked, but the stored strings in the arrays are left as they were.
                textBoxRAD.Text = string.Empty;
                textBoxRmJ.Text = string.Empty;
                textBoxRpJ.Text = string.Empty;
                textBoxCmJ.Text = string.Empty;
                textBoxCpJ.Text = string.Empty;
                textBoxVRA.Text = string.Empty;

                textBoxLeftRailX.Text  = string.Empty;
                textBoxLeftRailY.Text  = string.Empty;
                textBoxRightRailX.Text = string.Empty;
                textBoxRightRailY.Text = string.Empty;

                textBoxRAD.Enabled = false;
                textBoxRmJ.Enabled = false;
                textBoxRpJ.Enabled = false;
                textBoxCmJ.Enabled = false;
                textBoxCpJ.Enabled = false;
                textBoxVRA.Enabled = false;

                EnaDisaLeftRightRail(false);
            }
            else if (_parentPanel.Node.Level == 2)
            {
                // The node's Tag is cast to ClassSection, and its TrackSet is indexed with the
                // same _myIndex as the parameter arrays.
                ClassSection.SectionTrackSet trs = ((ClassSection)_parentPanel.Node.Tag).TrackSet[_myIndex];

                //Update textboxes with either the value from the track or the default value from the parameter file
                UpdateTextBoxAndParameters(textBoxRAD, _parametersClearRoute.ExportRAD, trs.Radius, 0);
                UpdateTextBoxAndParameters(textBoxRmJ, _parametersClearRoute.ExportRmJ, trs.RmJ, 0);
                UpdateTextBoxAndParameters(textBoxRpJ, _parametersClearRoute.ExportRpJ, trs.RpJ, 0);
                // Cant from the section is scaled by 1000 to match the mm label. For example, 0.12
                // becomes 120 and is shown as "120" with no decimals.
                UpdateTextBoxAndParameters(textBoxCmJ, _parametersClearRoute.ExportCmJ, trs.CmJ * 1000, 0);
                UpdateTextBoxAndParameters(textBoxCpJ, _parametersClearRoute.ExportCpJ, trs.CpJ * 1000, 0);
                UpdateTextBoxAndParameters(textBoxVRA, _parametersClearRoute.ExportVRA, trs.VRA, 0);

                //Enable the textboxes
                textBoxRAD.Enabled = true;
                // All five boxes are enabled here regardless of whether the section supplied a
                // value. EnaDisaExtension may later narrow this.
                textBoxRmJ.Enabled = true;
                textBoxRpJ.Enabled = true;
                textBoxCmJ.Enabled = true;
                textBoxCpJ.Enabled = true;
                textBoxVRA.Enabled = true;

                // The rail boxes get their own source selection and their own enable state.
                UpdateLeftRightRailValues();
            }

            // Icons are set from whatever text ended up in each box, covering both branches.
            // TextChanged alone would skip any text that does not parse.
            SetArcImage(panelRAD, textBoxRAD.Text);
            SetArcImage(panelRmJ, textBoxRmJ.Text);
            SetArcImage(panelRpJ, textBoxRpJ.Text);
            SetCantImage(panelCmJ, textBoxCmJ.Text);
            SetCantImage(panelCpJ, textBoxCpJ.Text);
            SetVraImage(panelVRA, textBoxVRA.Text);    
        }
        /// <summary>
        /// Chooses rail positions from three sources in order. First the projection onto the main
        /// track, then a calculation from cant angles and rail distances, and finally the stored
        /// strings, which stay editable.
        /// </summary>
        public void UpdateLeftRightRailValues()
        {
            // Before Show, or for any node that is not level 2, the rail boxes keep their current
            // content and state.
            if (_myIndex < 0 || _parentPanel.Node.Level != 2) return; //If the node is not a track node, return immediately

            ClassSection                    sec   = (ClassSection)_parentPanel.Node.Tag;
            ClassSection.SectionTrackSet    trs   = sec.TrackSet[_myIndex];
            // parCr is the section's own first clear-route entry, reached through the node rather
            // than the object passed to Show. The cant branch below writes both.
            AnalysisParameterClearRoute     parCr = ((ClassSection)_parentPanel.Node.Tag).Parameters.ClearRouteList[0];

            #region Compute new coordinates for the rails from the projection result
            BSplineTrack mainTrack = sec.MainTrack;         //The main track
            ITrackInfo   workTrack = sec.TrackSet[_myIndex].TrackInfo;      //The current track

            // If either the main track or this track's info is missing, the projection is skipped
            // and the cant-based calculation is tried instead.
            if (mainTrack != null && workTrack != null)
            {
                Brimeto.Rw.Core.VectorMath.Point3D workLeft  = workTrack.LeftRailAtInnerEdge;    //Work left rail
                Brimeto.Rw.Core.VectorMath.Point3D workRight = workTrack.RightRailAtInnerEdge;   //Work right rail

                ITrackProjectionResult projLeft, projRight;
                // Both rails must project. If only one succeeds, no projected value is used and
                // control falls through to the calculation below.
                if (mainTrack.TryProject(true, workLeft, true, out projLeft) &&
                    mainTrack.TryProject(true, workRight, true, out projRight))
                {
                    // Lateral is shown as X and Height as Y, each with four decimals.
                    CoordinateOffset leftRail  = projLeft.MeasureOffset( projLeft.LeftRailAtInnerEdge, true, false);
                    CoordinateOffset rightRail = projRight.MeasureOffset(projRight.LeftRailAtInnerEdge, true, false);

                    // UpdateTextBoxAndParameters keeps any stored non-empty value other than "0",
                    // so a saved rail position wins over the projection. Only unset slots take the
                    // projected numbers.
                    UpdateTextBoxAndParameters(textBoxLeftRailX,  _parametersClearRoute.LeftRailX,  leftRail.Lateral, 4);
                    UpdateTextBoxAndParameters(textBoxLeftRailY,  _parametersClearRoute.LeftRailY,  leftRail.Height, 4);

                    UpdateTextBoxAndParameters(textBoxRightRailX, _parametersClearRoute.RightRailX, rightRail.Lateral, 4);
                    UpdateTextBoxAndParameters(textBoxRightRailY, _parametersClearRoute.RightRailY, rightRail.Height, 4);

                    // Projected rails are read-only, and the early return keeps the cant branch
                    // from overwriting them.
                    EnaDisaLeftRightRail(false);
                    return;
                }
            }
            #endregion

            // This path needs both rail distances of this track. A NaN in either one sends control
            // to the stored strings.
            if (!double.IsNaN(trs.LeftRail) && !double.IsNaN(trs.RightRail))
            {
                #region Compute rails from cant and superelevation values
                // These are reference offsets relative to track 0: the difference of the
                // centreline coordinates, minus track 0's left-rail distance resolved by its cant
                // angle. For track 0 with cant angle 0 and LeftRail 0.75, dWorkHeight is 0 - 0 -
                // 1·0.75 = -0.75 and dWorkOffset is 0 - 0 - 0·0.75 = 0.
                double dWorkHeight = ((SiPoint)trs.CenterLine).Y - ((SiPoint)sec.TrackSet[0].CenterLine).Y - Math.Cos(sec.CantAngle(0)) * sec.TrackSet[0].LeftRail;
                double dWorkOffset = trs.CenterLine.Z - sec.TrackSet[0].CenterLine.Z - Math.Sin(sec.CantAngle(0)) * sec.TrackSet[0].LeftRail;

                // Both rail points start at the origin before Polar applies this track's cant
                // angle and rail distance.
                SiPoint pLeft  = new SiPoint(0, 0);
                SiPoint pRight = new SiPoint(pLeft);

                pLeft.Polar(sec.CantAngle(_myIndex), trs.LeftRail);
                pRight.Polar(sec.CantAngle(_myIndex), trs.RightRail);

                // Unlike the projection branch, computed rails always overwrite the text and the
                // stored strings, whatever was saved before.
                textBoxLeftRailX.Text  = SiBase.DoubleToString(pLeft.X  + dWorkHeight, 4);
                textBoxLeftRailY.Text  = SiBase.DoubleToString(pLeft.Y  + dWorkOffset, 4);

                textBoxRightRailX.Text = SiBase.DoubleToString(pRight.X + dWorkHeight, 4);
                textBoxRightRailY.Text = SiBase.DoubleToString(pRight.Y + dWorkOffset, 4);

                _parametersClearRoute.LeftRailX[_myIndex]  = textBoxLeftRailX.Text;
                _parametersClearRoute.LeftRailY[_myIndex]  = textBoxLeftRailY.Text;

                _parametersClearRoute.RightRailX[_myIndex] = textBoxRightRailX.Text;
                _parametersClearRoute.RightRailY[_myIndex] = textBoxRightRailY.Text;

                // The same strings also go into the section's own parameters, so both parameter
                // objects carry the computed rails.
                parCr.LeftRailX [_myIndex] = textBoxLeftRailX. Text;
                parCr.LeftRailY [_myIndex] = textBoxLeftRailY. Text;
                parCr.RightRailX[_myIndex] = textBoxRightRailX.Text;
                parCr.RightRailY[_myIndex] = textBoxRightRailY.Text;

                EnaDisaLeftRightRail(false);
                #endregion
            }
            else
            {
                // With no usable rail data, the stored strings are shown and the boxes are
                // unlocked. The Leave handlers then validate and store what the user types.
                textBoxLeftRailX.Text  = _parametersClearRoute.LeftRailX[_myIndex];
                textBoxLeftRailY.Text  = _parametersClearRoute.LeftRailY[_myIndex];

                textBoxRightRailX.Text = _parametersClearRoute.RightRailX[_myIndex];
                textBoxRightRailY.Text = _parametersClearRoute.RightRailY[_myIndex];

                EnaDisaLeftRightRail(true);
            }
        }

        /// <summary>
        /// Depending on the given values, set the textbox color and data.
        /// </summary>
        /// <param name="textBox">Textbox to update</param>
        /// <param name="parameters">List of parameters from the parameters clear route object. This will contain a default value from the analysis parameter list.</param>
        /// <param name="value">Default value for the textbox. Only used if there is no value present in the parameter object.</param>
        /// <param name="dec">The number of decimals</param>
        private void UpdateTextBoxAndParameters(TextBox textBox, string[] parameters, double value, int dec)
        {
            // A non-finite value shows the stored string. A finite value replaces the stored
            // string only when it is empty or exactly "0", and is then written back. For example,
            // with stored "" and value 350.6 at dec 0, the box and the array both get "351". With
            // stored "300", "300" is shown and 350.6 is ignored. A stored "0.0" does not count as
            // unset.
            string parameterValue = parameters[_myIndex];
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                textBox.Text = parameterValue;
            }
            else if (string.IsNullOrEmpty(parameterValue) || parameterValue == "0")
            {
                // Invariant formatting always writes '.' as the decimal separator, whatever the
                // user's locale.
                string result = value.ToString(@"F" + dec, NumberFormatInfo.InvariantInfo);
                textBox.Text = result;
                parameters[_myIndex] = result;
            }
            else
            {
                textBox.Text = parameterValue;
            }
        }
        /// <summary>
        /// Enabling or disabling empty textboxes. There must be swithces
        /// for the ballast purge files not to calculate extensions.
        /// </summary>
        /// <param name="ext">Only the "SCP" extension disables extension calculations.</param>	
        public void EnaDisaExtension(string ext)
        {
            // Does nothing before Show, or when the parent's node is not a level-2 section node.
            if (_myIndex < 0) return;
            if (_parentPanel.Node.Level != 2) return;

            ClassSection.SectionTrackSet trs = ((ClassSection)_parentPanel.Node.Tag).TrackSet[_myIndex];

            // For any other extension, only boxes whose section value is NaN are switched on, and
            // boxes with measured values keep their current state. "SCP" switches all five off.
            // The RAD and LSP boxes are never touched here.
            if (ext != "SCP")
            {
                if (double.IsNaN(trs.RmJ)) textBoxRmJ.Enabled = true;
                if (double.IsNaN(trs.RpJ)) textBoxRpJ.Enabled = true;
                if (double.IsNaN(trs.CmJ)) textBoxCmJ.Enabled = true;
                if (double.IsNaN(trs.CpJ)) textBoxCpJ.Enabled = true;
                if (double.IsNaN(trs.VRA)) textBoxVRA.Enabled = true;
            }
            else
            {
                textBoxRmJ.Enabled = false;
                textBoxRpJ.Enabled = false;
                textBoxCmJ.Enabled = false;
                textBoxCpJ.Enabled = false;
                textBoxVRA.Enabled = false;
            }           
        }
        /// <summary>
        /// Enable/disable textbox for the left and right rail
        /// </summary>
        /// <param name="ena">Enable: <c>true</c>, disable: <c>false</c></param>
        private void EnaDisaLeftRightRail(bool ena)
        {
            textBoxLeftRailX.Enabled  = ena;
            textBoxLeftRailY.Enabled  = ena;
            textBoxRightRailX.Enabled = ena;
            textBoxRightRailY.Enabled = ena;
        }
        /// <summary>
        /// Set the combo box addresses
        /// </summary>
        /// <param name="cb">combobox</param>
        private void SetComboBoxId(ComboBox cb)
        {
            // Items are added in Tracklist order, so item index equals list index.
            // comboBoxID_DrawItem relies on this.
            cb.Items.Clear();
            foreach (TrackId tmpTrackId in _parentPanel.Tracklist)
            {
                cb.Items.Add(tmpTrackId.AsString);
            }
        }
        /// <summary>
        /// Set the combo box fixity
        /// </summary>
        /// <param name="cb">combobox</param>
        private void SetComboBoxTtt(ComboBox cb)
        {
            cb.Items.Clear();
            // Items are added in FixatyList order, so item index equals list index.
            // comboBoxTTT_DrawItem relies on this.
            foreach (TrackFixatyItem tmpFix in _parentPanel.FixatyList)
            {
                cb.Items.Add(tmpFix.Name);
            }
        }
        /// <summary>
        /// Store the index so the ouput file name changes with a new track selection
        /// </summary>
        private void comboBoxID_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is stored first because SetOutputFileName runs right after it.
            _parametersClearRoute.ExportID[_myIndex] = comboBoxID.SelectedIndex;
            _parentPanel.SetOutputFileName();
        }
        /// <summary>
        /// Store the selected fixity index
        /// </summary>
        private void comboBoxTTT_SelectedIndexChanged(object sender, EventArgs e)
        {
            _parametersClearRoute.ExportTTT[_myIndex] = comboBoxTTT.SelectedIndex;
        }
        /// <summary>
        /// Fill the address combobox
        /// </summary>
        private void comboBoxID_DrawItem(object sender, DrawItemEventArgs e)
        {
            // The combo box is owner-drawn. Its back colour is recomputed on every item draw, so
            // it follows the Enabled state.
            ComboBox cb = (ComboBox)sender;
            
            // Set the combobox back color depending on its enabled state.
            cb.BackColor = Color.FromName(cb.Enabled ? @"Window" : @"Control");

            // Draw the background of the item.
            e.DrawBackground();
            //Draw the text for each item in the combobox
            if (e.Index < 0) return;     //During the initialization, there will be nothing to draw

            // The text is taken from the parent's Tracklist by index, not from the item string. It
            // is drawn in three columns at offsets of 0, 20 and 50 pixels.
            TrackId ti = _parentPanel.Tracklist[e.Index];

            e.Graphics.DrawString(ti.Letter, e.Font, Brushes.Black, new Point(e.Bounds.X,       e.Bounds.Y));
            e.Graphics.DrawString(ti.Track,  e.Font, Brushes.Black, new Point(e.Bounds.X + 20,  e.Bounds.Y));
            e.Graphics.DrawString(ti.Name,   e.Font, Brushes.Black, new Point(e.Bounds.X + 50,  e.Bounds.Y));
        }
        /// <summary>
        /// Fill in the TTT combobox
        /// </summary>
        private void comboBoxTTT_DrawItem(object sender, DrawItemEventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            
            // Set the combobox back color depending on its enabled state.
            cb.BackColor = Color.FromName(cb.Enabled ? @"Window" : @"Control");

            // Draw the background of the item.
            e.DrawBackground();
            //Draw the text for each item in the combobox
            if (e.Index < 0) return;     //During the initialization, there will be nothing to draw

            // As with the track combo, the text comes from FixatyList by index, so the list must
            // still match the items added by SetComboBoxTtt.
            TrackFixatyItem ti = _parentPanel.FixatyList[e.Index];

            e.Graphics.DrawString(ti.Name, e.Font, Brushes.Black, new Point(e.Bounds.X, e.Bounds.Y));
        }
        /// <summary>
        /// Fill in the picture for horizontal radius control
        /// </summary>
        /// <param name="panel">panel for picture</param>
        /// <param name="result">value</param>
        private void SetArcImage(Panel panel, string result)
        {
            // The sign picks the image. Negative shows the image keyed CL_ArcLeft (2), positive
            // shows CL_ArcRight (3), and zero shows CL_Straight (0). For example, "-450" gets the
            // left-arc image.
            if (System.Format.ToDouble(result) < 0)
                panel.BackgroundImage = imageList1.Images[2];
            else if (System.Format.ToDouble(result) > 0)
                panel.BackgroundImage = imageList1.Images[3];
            else
                panel.BackgroundImage = imageList1.Images[0];
        }
        /// <summary>
        /// Fill in the picture for cant direction control
        /// </summary>
        /// <param name="panel">panel for picture</param>
        /// <param name="result">value</param>
        private void SetCantImage(Panel panel, string result)
        {
            // Negative shows CL_CantUp (6), positive shows CL_CantDown (7), and zero shows
            // CL_Plane (1).
            if (System.Format.ToDouble(result) < 0)
                panel.BackgroundImage = imageList1.Images[6];
            else if (System.Format.ToDouble(result) > 0)
                panel.BackgroundImage = imageList1.Images[7];
            else
                panel.BackgroundImage = imageList1.Images[1];
        }
        /// <summary>
        /// Fill in the picture for vertical radius control
        /// </summary>
        /// <param name="panel">panel for picture</param>
        /// <param name="result">value</param>
        private void SetVraImage(Panel panel, string result)
        {
            // Unlike the other two, the test order here is positive first. Positive shows
            // CL_ArcHog (4), negative shows CL_ArcSag (5), and zero shows CL_Plane (1).
            if (System.Format.ToDouble(result) > 0)
                panel.BackgroundImage = imageList1.Images[4];
            else if (System.Format.ToDouble(result) < 0)
                panel.BackgroundImage = imageList1.Images[5];
            else
                panel.BackgroundImage = imageList1.Images[1];
        }
        /// <summary>
        /// Fill in the image: invariant culture is important
        /// </summary>
        private void textBoxRAD_TextChanged(object sender, EventArgs e)
        {
            // The icon changes only while the text parses, so partial input such as "-" or ""
            // leaves the previous icon. Nothing is stored here; storing happens on Leave.
            if (CheckValidDouble(sender)) SetArcImage(panelRAD,((TextBox)sender).Text);
        }
        /// <summary>
        /// Fill in the image: invariant culture is important
        /// </summary>
        private void textBoxRmJ_TextChanged(object sender, EventArgs e)
        {
            if (CheckValidDouble(sender)) SetArcImage(panelRmJ, ((TextBox)sender).Text);
        }
        /// <summary>
        /// Fill in the image: invariant culture is important
        /// </summary>
        private void textBoxRpJ_TextChanged(object sender, EventArgs e)
        {
            if (CheckValidDouble(sender)) SetArcImage(panelRpJ, ((TextBox)sender).Text);
        }
        /// <summary>
        /// Fill in the image: invariant culture is important
        /// </summary>
        private void textBoxCmJ_TextChanged(object sender, EventArgs e)
        {
            // Because CheckValidDouble turns commas into dots, "12,5" already counts as 12.5 while
            // typing, and the cant icon updates.
            if (CheckValidDouble(sender)) SetCantImage(panelCmJ, ((TextBox)sender).Text);
        }
        /// <summary>
        /// Fill in the image: invariant culture is important
        /// </summary>
        private void textBoxCpJ_TextChanged(object sender, EventArgs e)
        {
            if (CheckValidDouble(sender)) SetCantImage(panelCpJ, ((TextBox)sender).Text);
        }
        /// <summary>
        /// Fill in the image: invariant culture is important
        /// </summary>
        private void textBoxVRA_TextChanged(object sender, EventArgs e)
        {
            // The vertical-radius icon follows the sign rules of SetVraImage, which are the
            // reverse order of the arc icon.
            if (CheckValidDouble(sender)) SetVraImage(panelVRA, ((TextBox)sender).Text);
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxRAD_Leave(object sender, EventArgs e)
        {
            // On success the box text is rewritten with no decimals and the result is stored. On
            // failure focus returns to the box and the array keeps its old value.
            string check = "";
            if (CheckDoubleAsString(sender,ref check, 0,false,false))
            {
                // Only validated, reformatted text reaches the export array.
                _parametersClearRoute.ExportRAD[_myIndex] = check;
				SetArcImage(panelRAD,check);
           }
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxRmJ_Leave(object sender, EventArgs e)
        {
            string check = "";
            if (CheckDoubleAsString(sender,ref check, 0,false,false))
            {
                _parametersClearRoute.ExportRmJ[_myIndex] = check;
				SetArcImage(panelRmJ, check);
			}
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxRpJ_Leave(object sender, EventArgs e)
        {
            string check = "";
            if (CheckDoubleAsString(sender,ref check, 0,false,false))
            {
                _parametersClearRoute.ExportRpJ[_myIndex] = check;
				SetArcImage(panelRpJ, check);
			}
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxVRA_Leave(object sender, EventArgs e)
        {
            string check = "";
            if (CheckDoubleAsString(sender,ref check, 0,false,false))
            {
                _parametersClearRoute.ExportVRA[_myIndex] = check;
				SetVraImage(panelVRA, check);
			}
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxLSP_Leave(object sender, EventArgs e)
        {
            string check = "";
            if (CheckDoubleAsString(sender, ref check, 0, false, false))
            {
                // Speed has no icon, so only the stored value changes.
                _parametersClearRoute.ExportLSP[_myIndex] = check;
            }
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxCmJ_Leave(object sender, EventArgs e)
        {
            string check = "";
            if (CheckDoubleAsString(sender,ref check, 0,false,false))
            {
                _parametersClearRoute.ExportCmJ[_myIndex] = check;
				SetCantImage(panelCmJ, check);
			}
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxCpJ_Leave(object sender, EventArgs e)
        {
            string check = "";
            if (CheckDoubleAsString(sender,ref check, 0,false,false))
            {
                _parametersClearRoute.ExportCpJ[_myIndex] = check;
				SetCantImage(panelCpJ, check);
			}
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxLeftRailX_Leave(object sender, EventArgs e)
        {
            string check = "";
            // Rail coordinates keep four decimals and must not be negative. A negative entry is
            // refused, the box is refocused and nothing is stored. Zero is accepted.
            if (CheckDoubleAsString(sender,ref check, 4,false,true))
            {
                _parametersClearRoute.LeftRailX[_myIndex] = check;
            }
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxLeftRailY_Leave(object sender, EventArgs e)
        {
            string check = "";
            if (CheckDoubleAsString(sender,ref check, 4,false,true))
            {
                _parametersClearRoute.LeftRailY[_myIndex] = check;
            }
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxRightRailX_Leave(object sender, EventArgs e)
        {
            string check = "";
            if (CheckDoubleAsString(sender,ref check, 4,false,true))
            {
                    _parametersClearRoute.RightRailX[_myIndex] = check;
            }
        }
        /// <summary>
        /// Decimal character and InvarinatCulture is important
        /// </summary>
        private void textBoxRightRailY_Leave(object sender, EventArgs e)
        {
            string check = "";
            if (CheckDoubleAsString(sender,ref check, 4,false,true))
            {
                _parametersClearRoute.RightRailY[_myIndex] = check;
            }
        }
        /// <summary>
        /// general double check routine for leave event
        /// </summary>
        /// <returns>success</returns>
        private bool CheckDoubleAsString(object sender, ref string res, int dec, bool noZero,bool noNeg)
        {
            TextBox tb = (TextBox)sender;
            try
            {
                double d = System.Format.ToDouble(tb.Text);
                res = SiBase.DoubleToString(d, dec);
                // Zero is always shown as plain "0" whatever dec is, while res keeps the formatted
                // string.
                tb.Text = (d == 0) ? "0" : res;
            }
            catch (Exception)
            {
                // Focusing the box inside its own Leave handler keeps the user in the box until
                // the text parses.
                tb.Focus();
                tb.SelectAll();
                return false;
            }

            // The zero and sign checks parse the rounded string res, not the raw input.
            if (noZero && System.Format.ToDouble(res) == 0.0)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }

            if (noNeg && System.Format.ToDouble(res) < 0.0)
            {
                tb.Focus();
                tb.SelectAll();
                return false;
            }

            return true;
        }
        /// <summary>
        /// Checks if the content is a valid double
        /// </summary>
        /// <param name="sender">The textbox being modified</param>
        /// <returns><c>False</c> when the text is not a valid double. <c>True</c> otherwise.</returns>
        private bool CheckValidDouble(object sender)
        {
            // Empty text is rejected outright, so a cleared box never changes its icon.
            string val = ((TextBox)sender).Text;

            if (string.IsNullOrEmpty(val)) return false;

            // Commas become dots before the invariant parse, so "1,5" is read as 1.5. "1.234,5"
            // becomes "1.234.5" and fails.
            val = val.Replace(',', '.');

            double result;
            if (double.TryParse(val, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out result))
            {
                // Strings such as "NaN" or "Infinity" parse successfully but are rejected here.
                return !(double.IsNaN(result) || double.IsInfinity(result));
            }
            return false;
        }
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components owns imageList1, which was created with it in InitializeComponent, so
			// disposing components also releases the icons.
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PanelCearRouteTrack));
            this.labelLSPDim = new System.Windows.Forms.Label();
            this.labelVRADim = new System.Windows.Forms.Label();
            this.labelRADDim = new System.Windows.Forms.Label();
            this.textBoxLSP = new System.Windows.Forms.TextBox();
            this.textBoxVRA = new System.Windows.Forms.TextBox();
            this.textBoxRAD = new System.Windows.Forms.TextBox();
            this.comboBoxID = new System.Windows.Forms.ComboBox();
            this.labelTrack = new System.Windows.Forms.Label();
            this.labelRmJDim = new System.Windows.Forms.Label();
            this.textBoxRmJ = new System.Windows.Forms.TextBox();
            this.labelRpJDim = new System.Windows.Forms.Label();
            this.textBoxRpJ = new System.Windows.Forms.TextBox();
            this.labelCpJDim = new System.Windows.Forms.Label();
            this.textBoxCpJ = new System.Windows.Forms.TextBox();
            this.labelCmJDim = new System.Windows.Forms.Label();
            this.textBoxCmJ = new System.Windows.Forms.TextBox();
            this.comboBoxTTT = new System.Windows.Forms.ComboBox();
            this.panelRAD = new System.Windows.Forms.Panel();
            this.panelRmJ = new System.Windows.Forms.Panel();
            this.panelRpJ = new System.Windows.Forms.Panel();
            this.panelCmJ = new System.Windows.Forms.Panel();
            this.panelCpJ = new System.Windows.Forms.Panel();
            this.panelVRA = new System.Windows.Forms.Panel();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.textBoxLeftRailX = new System.Windows.Forms.TextBox();
            this.labelLRX = new System.Windows.Forms.Label();
            this.labelLRY = new System.Windows.Forms.Label();
            this.textBoxLeftRailY = new System.Windows.Forms.TextBox();
            this.labelRRY = new System.Windows.Forms.Label();
            this.textBoxRightRailY = new System.Windows.Forms.TextBox();
            this.labelRRX = new System.Windows.Forms.Label();
            this.textBoxRightRailX = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labelLSPDim
            // 
            this.labelLSPDim.AutoSize = true;
            this.labelLSPDim.BackColor = System.Drawing.Color.White;
            this.labelLSPDim.Location = new System.Drawing.Point(63, 77);
            this.labelLSPDim.Name = "labelLSPDim";
            this.labelLSPDim.Size = new System.Drawing.Size(32, 13);
            this.labelLSPDim.TabIndex = 120;
            this.labelLSPDim.Text = "km/h";
            // 
            // labelVRADim
            // 
            this.labelVRADim.AutoSize = true;
            this.labelVRADim.Location = new System.Drawing.Point(63, 227);
            this.labelVRADim.Name = "labelVRADim";
            this.labelVRADim.Size = new System.Drawing.Size(15, 13);
            this.labelVRADim.TabIndex = 119;
            this.labelVRADim.Text = "m";
            // 
            // labelRADDim
            // 
            this.labelRADDim.AutoSize = true;
            this.labelRADDim.Location = new System.Drawing.Point(63, 101);
            this.labelRADDim.Name = "labelRADDim";
            this.labelRADDim.Size = new System.Drawing.Size(15, 13);
            this.labelRADDim.TabIndex = 118;
            this.labelRADDim.Text = "m";
            // 
            // textBoxLSP
            // 
            this.textBoxLSP.Location = new System.Drawing.Point(4, 73);
            this.textBoxLSP.Name = "textBoxLSP";
            this.textBoxLSP.Size = new System.Drawing.Size(56, 20);
            this.textBoxLSP.TabIndex = 2;
            this.textBoxLSP.Leave += new System.EventHandler(this.textBoxLSP_Leave);
            // 
            // textBoxVRA
            // 
            this.textBoxVRA.Location = new System.Drawing.Point(4, 223);
            this.textBoxVRA.Name = "textBoxVRA";
            this.textBoxVRA.Size = new System.Drawing.Size(56, 20);
            this.textBoxVRA.TabIndex = 8;
            this.textBoxVRA.TextChanged += new System.EventHandler(this.textBoxVRA_TextChanged);
            this.textBoxVRA.Leave += new System.EventHandler(this.textBoxVRA_Leave);
            // 
            // textBoxRAD
            // 
            this.textBoxRAD.Location = new System.Drawing.Point(4, 98);
            this.textBoxRAD.Name = "textBoxRAD";
            this.textBoxRAD.Size = new System.Drawing.Size(56, 20);
            this.textBoxRAD.TabIndex = 3;
            this.textBoxRAD.TextChanged += new System.EventHandler(this.textBoxRAD_TextChanged);
            this.textBoxRAD.Leave += new System.EventHandler(this.textBoxRAD_Leave);
            // 
            // comboBoxID
            // 
            this.comboBoxID.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxID.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.comboBoxID.FormattingEnabled = true;
            this.comboBoxID.Location = new System.Drawing.Point(4, 23);
            this.comboBoxID.Name = "comboBoxID";
            this.comboBoxID.Size = new System.Drawing.Size(120, 21);
            this.comboBoxID.TabIndex = 0;
            this.comboBoxID.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxID_DrawItem);
            this.comboBoxID.SelectedIndexChanged += new System.EventHandler(this.comboBoxID_SelectedIndexChanged);
            // 
            // labelTrack
            // 
            this.labelTrack.AutoSize = true;
            this.labelTrack.Location = new System.Drawing.Point(38, 6);
            this.labelTrack.Name = "labelTrack";
            this.labelTrack.Size = new System.Drawing.Size(35, 13);
            this.labelTrack.TabIndex = 121;
            this.labelTrack.Text = "Track";
            // 
            // labelRmJDim
            // 
            this.labelRmJDim.AutoSize = true;
            this.labelRmJDim.Location = new System.Drawing.Point(63, 126);
            this.labelRmJDim.Name = "labelRmJDim";
            this.labelRmJDim.Size = new System.Drawing.Size(15, 13);
            this.labelRmJDim.TabIndex = 124;
            this.labelRmJDim.Text = "m";
            // 
            // textBoxRmJ
            // 
            this.textBoxRmJ.Location = new System.Drawing.Point(4, 123);
            this.textBoxRmJ.Name = "textBoxRmJ";
            this.textBoxRmJ.Size = new System.Drawing.Size(56, 20);
            this.textBoxRmJ.TabIndex = 4;
            this.textBoxRmJ.TextChanged += new System.EventHandler(this.textBoxRmJ_TextChanged);
            this.textBoxRmJ.Leave += new System.EventHandler(this.textBoxRmJ_Leave);
            // 
            // labelRpJDim
            // 
            this.labelRpJDim.AutoSize = true;
            this.labelRpJDim.Location = new System.Drawing.Point(63, 153);
            this.labelRpJDim.Name = "labelRpJDim";
            this.labelRpJDim.Size = new System.Drawing.Size(15, 13);
            this.labelRpJDim.TabIndex = 127;
            this.labelRpJDim.Text = "m";
            // 
            // textBoxRpJ
            // 
            this.textBoxRpJ.Location = new System.Drawing.Point(4, 148);
            this.textBoxRpJ.Name = "textBoxRpJ";
            this.textBoxRpJ.Size = new System.Drawing.Size(56, 20);
            this.textBoxRpJ.TabIndex = 5;
            this.textBoxRpJ.TextChanged += new System.EventHandler(this.textBoxRpJ_TextChanged);
            this.textBoxRpJ.Leave += new System.EventHandler(this.textBoxRpJ_Leave);
            // 
            // labelCpJDim
            // 
            this.labelCpJDim.AutoSize = true;
            this.labelCpJDim.Location = new System.Drawing.Point(63, 201);
            this.labelCpJDim.Name = "labelCpJDim";
            this.labelCpJDim.Size = new System.Drawing.Size(23, 13);
            this.labelCpJDim.TabIndex = 133;
            this.labelCpJDim.Text = "mm";
            // 
            // textBoxCpJ
            // 
            this.textBoxCpJ.Location = new System.Drawing.Point(4, 198);
            this.textBoxCpJ.Name = "textBoxCpJ";
            this.textBoxCpJ.Size = new System.Drawing.Size(56, 20);
            this.textBoxCpJ.TabIndex = 7;
            this.textBoxCpJ.TextChanged += new System.EventHandler(this.textBoxCpJ_TextChanged);
            this.textBoxCpJ.Leave += new System.EventHandler(this.textBoxCpJ_Leave);
            // 
            // labelCmJDim
            // 
            this.labelCmJDim.AutoSize = true;
            this.labelCmJDim.Location = new System.Drawing.Point(63, 176);
            this.labelCmJDim.Name = "labelCmJDim";
            this.labelCmJDim.Size = new System.Drawing.Size(23, 13);
            this.labelCmJDim.TabIndex = 130;
            this.labelCmJDim.Text = "mm";
            // 
            // textBoxCmJ
            // 
            this.textBoxCmJ.Location = new System.Drawing.Point(4, 173);
            this.textBoxCmJ.Name = "textBoxCmJ";
            this.textBoxCmJ.Size = new System.Drawing.Size(56, 20);
            this.textBoxCmJ.TabIndex = 6;
            this.textBoxCmJ.TextChanged += new System.EventHandler(this.textBoxCmJ_TextChanged);
            this.textBoxCmJ.Leave += new System.EventHandler(this.textBoxCmJ_Leave);
            // 
            // comboBoxTTT
            // 
            this.comboBoxTTT.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.comboBoxTTT.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTTT.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.comboBoxTTT.FormattingEnabled = true;
            this.comboBoxTTT.Location = new System.Drawing.Point(4, 48);
            this.comboBoxTTT.Name = "comboBoxTTT";
            this.comboBoxTTT.Size = new System.Drawing.Size(120, 21);
            this.comboBoxTTT.TabIndex = 1;
            this.comboBoxTTT.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.comboBoxTTT_DrawItem);
            this.comboBoxTTT.SelectedIndexChanged += new System.EventHandler(this.comboBoxTTT_SelectedIndexChanged);
            // 
            // panelRAD
            // 
            this.panelRAD.BackColor = System.Drawing.Color.White;
            this.panelRAD.Location = new System.Drawing.Point(92, 98);
            this.panelRAD.Name = "panelRAD";
            this.panelRAD.Size = new System.Drawing.Size(20, 20);
            this.panelRAD.TabIndex = 136;
            // 
            // panelRmJ
            // 
            this.panelRmJ.BackColor = System.Drawing.Color.White;
            this.panelRmJ.Location = new System.Drawing.Point(92, 123);
            this.panelRmJ.Name = "panelRmJ";
            this.panelRmJ.Size = new System.Drawing.Size(20, 20);
            this.panelRmJ.TabIndex = 137;
            // 
            // panelRpJ
            // 
            this.panelRpJ.BackColor = System.Drawing.Color.White;
            this.panelRpJ.Location = new System.Drawing.Point(92, 148);
            this.panelRpJ.Name = "panelRpJ";
            this.panelRpJ.Size = new System.Drawing.Size(20, 20);
            this.panelRpJ.TabIndex = 138;
            // 
            // panelCmJ
            // 
            this.panelCmJ.BackColor = System.Drawing.Color.White;
            this.panelCmJ.Location = new System.Drawing.Point(92, 173);
            this.panelCmJ.Name = "panelCmJ";
            this.panelCmJ.Size = new System.Drawing.Size(20, 20);
            this.panelCmJ.TabIndex = 139;
            // 
            // panelCpJ
            // 
            this.panelCpJ.BackColor = System.Drawing.Color.White;
            this.panelCpJ.Location = new System.Drawing.Point(92, 198);
            this.panelCpJ.Name = "panelCpJ";
            this.panelCpJ.Size = new System.Drawing.Size(20, 20);
            this.panelCpJ.TabIndex = 140;
            // 
            // panelVRA
            // 
            this.panelVRA.BackColor = System.Drawing.Color.White;
            this.panelVRA.Location = new System.Drawing.Point(92, 223);
            this.panelVRA.Name = "panelVRA";
            this.panelVRA.Size = new System.Drawing.Size(20, 20);
            this.panelVRA.TabIndex = 141;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "CL_Straight.bmp");
            this.imageList1.Images.SetKeyName(1, "CL_Plane.bmp");
            this.imageList1.Images.SetKeyName(2, "CL_ArcLeft.bmp");
            this.imageList1.Images.SetKeyName(3, "CL_ArcRight.bmp");
            this.imageList1.Images.SetKeyName(4, "CL_ArcHog.bmp");
            this.imageList1.Images.SetKeyName(5, "CL_ArcSag.bmp");
            this.imageList1.Images.SetKeyName(6, "CL_CantUp.bmp");
            this.imageList1.Images.SetKeyName(7, "CL_CantDown.bmp");
            // 
            // textBoxLeftRailX
            // 
            this.textBoxLeftRailX.Location = new System.Drawing.Point(16, 248);
            this.textBoxLeftRailX.Name = "textBoxLeftRailX";
            this.textBoxLeftRailX.Size = new System.Drawing.Size(44, 20);
            this.textBoxLeftRailX.TabIndex = 9;
            this.textBoxLeftRailX.Leave += new System.EventHandler(this.textBoxLeftRailX_Leave);
            // 
            // labelLRX
            // 
            this.labelLRX.AutoSize = true;
            this.labelLRX.Location = new System.Drawing.Point(0, 250);
            this.labelLRX.Name = "labelLRX";
            this.labelLRX.Size = new System.Drawing.Size(14, 13);
            this.labelLRX.TabIndex = 143;
            this.labelLRX.Text = "X";
            // 
            // labelLRY
            // 
            this.labelLRY.AutoSize = true;
            this.labelLRY.Location = new System.Drawing.Point(64, 250);
            this.labelLRY.Name = "labelLRY";
            this.labelLRY.Size = new System.Drawing.Size(14, 13);
            this.labelLRY.TabIndex = 145;
            this.labelLRY.Text = "Y";
            // 
            // textBoxLeftRailY
            // 
            this.textBoxLeftRailY.Location = new System.Drawing.Point(81, 247);
            this.textBoxLeftRailY.Name = "textBoxLeftRailY";
            this.textBoxLeftRailY.Size = new System.Drawing.Size(44, 20);
            this.textBoxLeftRailY.TabIndex = 11;
            this.textBoxLeftRailY.Leave += new System.EventHandler(this.textBoxLeftRailY_Leave);
            // 
            // labelRRY
            // 
            this.labelRRY.AutoSize = true;
            this.labelRRY.Location = new System.Drawing.Point(64, 275);
            this.labelRRY.Name = "labelRRY";
            this.labelRRY.Size = new System.Drawing.Size(14, 13);
            this.labelRRY.TabIndex = 149;
            this.labelRRY.Text = "Y";
            // 
            // textBoxRightRailY
            // 
            this.textBoxRightRailY.Location = new System.Drawing.Point(81, 272);
            this.textBoxRightRailY.Name = "textBoxRightRailY";
            this.textBoxRightRailY.Size = new System.Drawing.Size(44, 20);
            this.textBoxRightRailY.TabIndex = 12;
            this.textBoxRightRailY.Leave += new System.EventHandler(this.textBoxRightRailY_Leave);
            // 
            // labelRRX
            // 
            this.labelRRX.AutoSize = true;
            this.labelRRX.Location = new System.Drawing.Point(0, 275);
            this.labelRRX.Name = "labelRRX";
            this.labelRRX.Size = new System.Drawing.Size(14, 13);
            this.labelRRX.TabIndex = 147;
            this.labelRRX.Text = "X";
            // 
            // textBoxRightRailX
            // 
            this.textBoxRightRailX.Location = new System.Drawing.Point(16, 272);
            this.textBoxRightRailX.Name = "textBoxRightRailX";
            this.textBoxRightRailX.Size = new System.Drawing.Size(44, 20);
            this.textBoxRightRailX.TabIndex = 10;
            this.textBoxRightRailX.Leave += new System.EventHandler(this.textBoxRightRailX_Leave);
            // 
            // PanelCearRouteTrack
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelRRY);
            this.Controls.Add(this.textBoxRightRailY);
            this.Controls.Add(this.labelRRX);
            this.Controls.Add(this.textBoxRightRailX);
            this.Controls.Add(this.labelLRY);
            this.Controls.Add(this.textBoxLeftRailY);
            this.Controls.Add(this.labelLRX);
            this.Controls.Add(this.textBoxLeftRailX);
            this.Controls.Add(this.panelVRA);
            this.Controls.Add(this.panelCpJ);
            this.Controls.Add(this.panelCmJ);
            this.Controls.Add(this.panelRpJ);
            this.Controls.Add(this.panelRmJ);
            this.Controls.Add(this.panelRAD);
            this.Controls.Add(this.comboBoxTTT);
            this.Controls.Add(this.labelCpJDim);
            this.Controls.Add(this.textBoxCpJ);
            this.Controls.Add(this.labelCmJDim);
            this.Controls.Add(this.textBoxCmJ);
            this.Controls.Add(this.labelRpJDim);
            this.Controls.Add(this.textBoxRpJ);
            this.Controls.Add(this.labelRmJDim);
            this.Controls.Add(this.textBoxRmJ);
            this.Controls.Add(this.labelTrack);
            this.Controls.Add(this.labelLSPDim);
            this.Controls.Add(this.labelVRADim);
            this.Controls.Add(this.labelRADDim);
            this.Controls.Add(this.textBoxLSP);
            this.Controls.Add(this.textBoxVRA);
            this.Controls.Add(this.textBoxRAD);
            this.Controls.Add(this.comboBoxID);
            this.Name = "PanelCearRouteTrack";
            this.Size = new System.Drawing.Size(128, 294);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
	}
}
