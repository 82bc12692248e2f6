/*
 * A user control that holds one to four ViewSubGraph children and lays them out as stacked rows,
 * or as a two-by-two grid when there are four. Every public command loops over Controls in order
 * and passes the call to each child. Each child's events are raised again with this control as the
 * sender. OnResize and PrintSubGraphs both use GetGraphLocation, so the screen layout and the
 * printed layout follow the same rules. Changing NumGraphs adds or removes children at the end of
 * Controls and then runs the layout again.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;

namespace EasySense_Software
{
    public class ViewGraphical : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// The public events are raised only by the temp_ forwarders, which replace the child
        /// sender with this control.
        /// </summary>
        public delegate void SelectionHasChangedEventHandler( object sender, EventArgsGeneralUse e );
        public event SelectionHasChangedEventHandler SelectionHasChanged;

        public delegate void ClickOnGraphAreaEventHandler( object sender, System.EventArgs e );
        public event ClickOnGraphAreaEventHandler ClickOnGraphArea;

        public enum SomethingHappeningEventType
        {
            Debug,
            ToTextPoint,
            ToTextBox,
            ToTextMove,
            ToPredict,
            ToZoom,
            ToSelection,
            ToBestFitPt1,
            ToBestFitPt2,
            ToBestFitDone,
            ToBestFitEndMove,
            ToBestFitMoveDone,
            BestFitDeleted,
            DifferenceFirstPoint,
            SensorVSensorPleaseDisplay,
        }

        public delegate void SomethingHappeningEventHandler( object sender, EventArgsGeneralUse e);
        public event SomethingHappeningEventHandler SomethingHappening;

        public delegate void ChangeTimeFormatEventHandler( object sender, System.EventArgs e);
        public event ChangeTimeFormatEventHandler ChangeTimeFormatEvent;

        public delegate void ShowSensorAxisLimitEventHandler( object sender, System.EventArgs e );
        public event ShowSensorAxisLimitEventHandler ShowSensorAxisLimit;

        public delegate void ShowXAxisDialogueEventHandler( object sender, System.EventArgs e );
        public event ShowXAxisDialogueEventHandler ShowXAxisDialogue;

        /// <summary>
        /// Set only during construction, so the first child is created without a call to
        /// Repopulate.
        /// </summary>
        private bool m_bDontRepopulateAsJustInit;

        public ViewGraphical()
        {
            BackColor = Color.White;
            // NumGraphs = 1 runs the full setter, including OnResize and Invalidate, while this
            // flag is true.
            m_bDontRepopulateAsJustInit = true;
            NumGraphs = 1;
            m_bDontRepopulateAsJustInit = false;
        }


        protected override void OnResize( EventArgs e )
        {
            // The index i must follow the Controls order so that each child gets the slot
            // GetGraphLocation assigns to that position.
            Rectangle rect = new Rectangle( Left, Top, Width, Height );
            int i = 0;

            foreach ( Control ctrl in Controls )
            {
                Rectangle rectChild = GetGraphLocation( i, rect );
                // GetGraphLocation works in the parent's coordinates (rect starts at Left, Top),
                // so X is shifted back by Left and Y is shifted back by Top.
                ctrl.Left = rectChild.Left - Left;
                ctrl.Width = rectChild.Width;
                ctrl.Top = rectChild.Top - Top;
                ctrl.Height = rectChild.Height;
                i++;
                // Each child is invalidated so it redraws at its new size.
                ctrl.Invalidate();
            }

            base.OnResize(e); 
        }

        public int NumGraphs
        {
            get
            {
                return( this.Controls.Count );
            }
            set
            {
                // Values outside 1 to 4 leave the children unchanged, but the layout and
                // invalidation below still run.
                if ( ( value >= 1 ) && ( value <= 4 ) )
                {
                    int i;

                    int nControls = this.Controls.Count;
                    if ( nControls != value )
                    {
                        Debug.Assert( nControls <= 4 );

                        if ( nControls > value )
                        {
                            // Children are removed from the end, so the earlier graphs keep their
                            // state; for example, going from 4 to 2 removes index 3 and then index
                            // 2.
                            for ( int j = nControls - 1; j > value - 1; j-- )
                            {
                                this.Controls.RemoveAt( j );
                            }
                        }
                        else
                        {
                            int nDiff = value - nControls;
                            for ( i = 0; i < nDiff; i++ )
                            {
                                ViewSubGraph theView = new ViewSubGraph();

                                this.Controls.Add( theView );

                                // A new child is repopulated straight away unless the constructor
                                // is running.
                                if ( !m_bDontRepopulateAsJustInit )
                                    theView.Repopulate( true, RepopType.Normal );

                                // Each new child's events are wired to the forwarders below;
                                // removed children are not unwired here.
                                theView.SelectionHasChanged += new ViewSubGraph.SelectionHasChangedEventHandler(temp_SelectionHasChanged);
                                theView.ClickOnGraphArea +=new ViewSubGraph.ClickOnGraphAreaEventHandler(temp_ClickOnGraphArea);
                                theView.SomethingHappening+=new ViewSubGraph.SomethingHappeningEventHandler(temp_SomethingHappening);
                                theView.ChangeTimeFormatEvent+=new ViewSubGraph.ChangeTimeFormatEventHandler(temp_ChangeTimeFormatEvent);
                                theView.ShowSensorAxisLimit+=new ViewSubGraph.ShowSensorAxisLimitEventHandler(temp_ShowSensorAxisLimit);
                                theView.ShowXAxisDialogue+=new ViewSubGraph.ShowXAxisDialogueEventHandler(temp_ShowXAxisDialogue);
                            }
                        }
                    }
                }

                // Layout depends on the child count, so every child's position is recalculated
                // after the count changes.
                OnResize( new EventArgs() );
                Invalidate( true );
            }
        }

        /// <summary>
        /// Uses the same layout as the screen, but inside the given rectangle (for example a
        /// printed page area), and lets each child draw itself with the supplied Graphics.
        /// </summary>
        public void PrintSubGraphs( Graphics g, Rectangle rect )
        {
            Rectangle rectFull = new Rectangle( rect.Left, rect.Top, rect.Width, rect.Height );
            int i = 0;

            foreach ( Control ctrl in Controls )
            {
                Rectangle rectChild = GetGraphLocation( i, rectFull );
                i++;

                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.PrintGraph( g, rectChild);
            }
        }

        /// <summary>
        /// Returns an empty rectangle when there are no children, because neither branch applies.
        /// </summary>
        private Rectangle GetGraphLocation( int nGraphIndex, Rectangle rectFull )
        {
            Rectangle rectReturn = new Rectangle( 0, 0, 0, 0 );

            int nControls = this.Controls.Count;
            if ( ( nControls >= 1 ) && ( nControls <= 3 ) )
            {
                // One to three graphs are stacked in rows of equal height; for a height of 300
                // with 3 graphs, each row is 100 high at Y offsets 0, 100 and 200. Integer
                // division can leave remainder pixels unused at the bottom (301 / 3 still gives
                // 100).
                int nHeight = rectFull.Height / nControls;
                int nWidth = rectFull.Width - 1;

                rectReturn.X = rectFull.X;
                rectReturn.Width = nWidth;
                rectReturn.Y = ( nHeight * nGraphIndex ) + rectFull.Top;
                rectReturn.Height = nHeight;
            }
            else if ( nControls == 4 )
            {
                int nWidth = rectFull.Width;
                // With four graphs, even indexes go in the left column and odd indexes in the
                // right. For a width of 400, the left cell is X 0 and width 200, and the right
                // cell is X 199 and width 201, so the two columns share one pixel column.
                if ( nGraphIndex % 2 == 0 )
                {
                    rectReturn.X = rectFull.X;
                    rectReturn.Width = nWidth / 2;
                }
                else
                {
                    rectReturn.X = rectFull.X + ( nWidth / 2 ) - 1;
                    rectReturn.Width = ( nWidth / 2 ) + 1;
                }

                // Indexes 0 and 1 form the top row, and indexes 2 and 3 start halfway down.
                if ( nGraphIndex < 2 )
                    rectReturn.Y = rectFull.Top;
                else
                    rectReturn.Y = ( rectFull.Height / 2 ) + rectFull.Top;

                rectReturn.Height = rectFull.Height / 2;
            }

            return ( rectReturn );
        }

        public void UpdateSelection()
        {
            foreach ( Control ctrl in Controls )
            {
                // The cast assumes every child control is a ViewSubGraph; any other control type
                // would throw InvalidCastException here and in the other broadcast methods.
                ViewSubGraph theView = (ViewSubGraph) ctrl ;
                theView.UpdateSelection();
            }
        }

        public void AddNewPoint()
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.AddNewPoint();
            }
        }

        /// <summary>
        /// Passed unchanged to each child's Repopulate.
        /// </summary>
        public enum RepopType
        {
            Normal,
            FindFirstNegative,
        }

        public void Repopulate( bool bClearChannelSelection, RepopType nRepopType )
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.Repopulate( bClearChannelSelection, nRepopType );
            }
        }

        public void HalfPredictions()
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.HalfPredictions();
            }
        }

        public void PrimeForBestFit( int nYAxisChannel, DS.GraphAxisType nXAxisType, int nXAxisChannel )
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.PrimeForBestFit( nYAxisChannel, nXAxisType, nXAxisChannel );
            }
        }

        public void PrimeGraphForDifferenceFirstPoint()
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph)ctrl;
                theView.PrimeGraphForDifferenceFirstPoint();
            }
        }

        public void NormalSelectionMode()
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.NormalSelectionMode();
            }
        }

        public void ClearAllDataAfterNew()
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.ClearAllDataAfterNew();
            }
        }

        public void EnterSVSMode()
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.EnterSVSMode();
            }
        }

        public void ExitSVSValues()
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.ExitSVSValues();
            }
        }

        public void SetAllTitles( string strTitle )
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.strTitle = strTitle;
            }
        }

        public string[] SaveTitles()
        {
            // The returned array has one entry per child, in Controls order, which is the order
            // RestoreTitles expects.
            string []strReturn = new string[Controls.Count];
            int i = 0;

            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                strReturn[i++] = theView.strTitle;
            }

            return ( strReturn );
        }

        /// <summary>
        /// Titles must have at least as many entries as there are children, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        public void RestoreTitles( string[] Titles )
        {
            int i = 0;

            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                // A null or empty entry becomes an empty title; both branches advance i so the
                // entries stay matched to the children.
                if ( ( Titles[i] == null ) || ( Titles[i] == "" ) )
                {
                    theView.strTitle = "";
                    i++;
                }
                else
                    theView.strTitle = Titles[i++];
            }
        }

        /// <summary>
        /// Raises the event again with this control as the sender, so subscribers cannot tell which
        /// child raised it; nothing happens when there are no subscribers.
        /// </summary>
        private void temp_SelectionHasChanged( object sender, EventArgsGeneralUse e )
        {
            if ( SelectionHasChanged != null )
                SelectionHasChanged( this, e );
        }

        private void temp_ClickOnGraphArea( object sender, System.EventArgs e )
        {
            if ( ClickOnGraphArea != null )
                ClickOnGraphArea( this, e );
        }

        private void temp_SomethingHappening( object sender, EventArgsGeneralUse e )
        {
            if ( SomethingHappening != null )
                SomethingHappening( this, e );
        }

        private void temp_ChangeTimeFormatEvent( object sender, System.EventArgs e )
        {
            if ( ChangeTimeFormatEvent != null )
                ChangeTimeFormatEvent( this, e );
        }

        private void temp_ShowSensorAxisLimit( object sender, System.EventArgs e )
        {
            if ( ShowSensorAxisLimit != null )
                ShowSensorAxisLimit( this, e );
        }

        private void temp_ShowXAxisDialogue( object sender, System.EventArgs e )
        {
            if ( ShowXAxisDialogue != null )
                ShowXAxisDialogue( this, e );
        }

        /// <summary>
        /// Each child adds its own entries to one shared list and receives its index so it can tag
        /// them. ToArray(typeof(string)) throws InvalidCastException if any element is not a
        /// string.
        /// </summary>
        public void GetSaveStringArray( out string[] astr )
        {
            int i = 0;
            ArrayList al = new ArrayList();

            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.GetSaveStringArray( i, ref al );
                i++;
            }

            astr = (string[]) al.ToArray(typeof(string));
        }

        /// <summary>
        /// Only one child is loaded per call: the child whose position matches the index in
        /// strP[0].
        /// </summary>
        public void SetLoadString( string[] strP )
        {
            int i = 0;
            int nToSet;
            
            // The index is parsed with the invariant culture; int.Parse throws FormatException if
            // the text is not an integer.
            nToSet = int.Parse( strP[0], CultureInfo.InvariantCulture );

            foreach ( Control ctrl in Controls )
            {
                // For example, "1" selects the second child. An index that is negative or not less
                // than the child count loads nothing. The whole array, including element 0, is
                // passed to the chosen child.
                if ( i == nToSet )
                {
                    ViewSubGraph theView = (ViewSubGraph) ctrl;
                    theView.SetLoadString( strP );
                    break;
                }

                i++;
            }
        }

        /// <summary>
        /// Called after loading so that each child can finish its setup.
        /// </summary>
        public void PostOpen()
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.PostOpen();
            }
        }

        /// <summary>
        /// Passes the XOR scope redraw to each child in Controls order.
        /// </summary>
        public void ScopeUnDrawAndDrawXOR()
        {
            foreach ( Control ctrl in Controls )
            {
                ViewSubGraph theView = (ViewSubGraph) ctrl;
                theView.ScopeUnDrawAndDrawXOR();
            }
        }
    }
}
