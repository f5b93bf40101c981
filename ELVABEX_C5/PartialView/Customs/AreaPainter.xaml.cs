/*
 * Lets the user view, select and draw polygonal areas of the current shop on the canvas
 * PaintCanvas. OnLoaded, which also reruns on an UpdateAreas message, draws one Path per Area
 * using the Area's own geometry object, and that shared object is how paths and areas are matched
 * later. Outside painting mode a left click hit-tests the paths and selects an area, and the
 * SelectedArea coerce callback moves the red highlight from the old path to the new one. In
 * painting mode, mouse moves drag a red dot and a rubber-band line, each left click fixes a dot
 * through InitGeo, and clicking near the first dot closes the polygon into the selected area's
 * Data. A right click leaves painting mode, clears the selection and removes all dots and lines.
 */
using Model;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SelneTra.PartialView.Customs
{
    /// <summary>
    /// Interaction logic for AreaPainter.xaml
    /// </summary>
    public partial class AreaPainter : UserControl
    {
        /// <summary>
        /// Selected area; its coerce callback repaints the old and new paths before the value is
        /// stored, and AffectsMeasure triggers a layout pass on change.
        /// </summary>
        public static readonly DependencyProperty selectedArea = DependencyProperty.Register("SelectedArea", typeof(Area), typeof(AreaPainter), new FrameworkPropertyMetadata(null,
                                                FrameworkPropertyMetadataOptions.AffectsMeasure,
                                                null, new CoerceValueCallback(CoerceArea)));

        /// <summary>
        /// Painting mode flag; its coerce callback prepares or drops the cursor dot each time a
        /// value is set.
        /// </summary>
        public static readonly DependencyProperty isPainting = DependencyProperty.Register("IsPainting", typeof(bool), typeof(AreaPainter), new FrameworkPropertyMetadata(false,
                                                FrameworkPropertyMetadataOptions.AffectsMeasure,
                                                null, new CoerceValueCallback(CoercePainting)));

        /// <summary>
        /// Rubber-band line from the last fixed dot to the cursor; InitGeo replaces it for each
        /// placed dot, and it is not cleared when painting stops.
        /// </summary>
        private Line CurLine;
        /// <summary>
        /// Dot that follows the cursor while painting; its Margin holds its top-left corner, and
        /// that corner is the vertex coordinate used for geometry and snapping.
        /// </summary>
        private Ellipse CurPoint;

        /// <summary>
        /// Runs while SelectedArea still returns the old value, so the old area's path is reset to
        /// black on white and the path holding the new value's geometry gets the red on light-grey
        /// highlight. Paths are matched with Geometry.Equals, which for dependency objects is
        /// instance identity, so only a path holding the Area's own Data object is found. The value
        /// is returned unchanged.
        /// </summary>
        private static object CoerceArea(DependencyObject d, object value)
        {
            if (((AreaPainter)d).SelectedArea != null && value != null)
            {
                foreach (UIElement Child in ((AreaPainter)d).PaintCanvas.Children)
                {
                    if (Child is Path)
                    {
                        if ((Child as Path).Data.Equals(((AreaPainter)d).SelectedArea.Data))
                        {
                            (Child as Path).Stroke = new SolidColorBrush(Colors.Black);
                            (Child as Path).Fill = new SolidColorBrush(Colors.White);
                        }
                        else if ((Child as Path).Data.Equals((value as Area).Data))
                        {
                            (Child as Path).Stroke = new SolidColorBrush(Colors.Red);
                            (Child as Path).Fill = new SolidColorBrush(Color.FromRgb(235, 235, 235));
                        }
                    }
                }
            }
            else if (((AreaPainter)d).SelectedArea != null)
            {
                // Clearing the selection (new value null): only the old path is reset.
                foreach (UIElement Child in ((AreaPainter)d).PaintCanvas.Children)
                {
                    if (Child is Path && (Child as Path).Data.Equals(((AreaPainter)d).SelectedArea.Data))
                    {
                        (Child as Path).Stroke = new SolidColorBrush(Colors.Black);
                        (Child as Path).Fill = new SolidColorBrush(Colors.White);
                    }
                }
            }
            else if (value != null)
            {
                // First selection (no old value): only the new path is highlighted.
                foreach (UIElement Child in ((AreaPainter)d).PaintCanvas.Children)
                {
                    if (Child is Path && (Child as Path).Data.Equals((value as Area).Data))
                    {
                        (Child as Path).Stroke = new SolidColorBrush(Colors.Red);
                        (Child as Path).Fill = new SolidColorBrush(Color.FromRgb(235, 235, 235));
                    }
                }
            }
            return value;
        }

        public Area SelectedArea
        {
            get { return (Area)GetValue(selectedArea); }
            set { SetValue(selectedArea, value); }
        }

        /// <summary>
        /// Setting true calls InitGeo, which fixes any existing dot and creates a fresh cursor dot;
        /// setting false drops the dot reference, so a later InitGeo has nothing to fix.
        /// </summary>
        private static object CoercePainting(DependencyObject d, object value)
        {
            if ((bool)value)
            {
                ((AreaPainter)d).InitGeo();
            }
            else
            {
                ((AreaPainter)d).CurPoint = null;
            }

            return value;
        }

        public bool IsPainting
        {
            get { return (bool)GetValue(isPainting); }
            set { SetValue(isPainting, value); }
        }
        /// <summary>
        /// Read from the shared settings on every access, so it follows whichever shop is current
        /// at that moment.
        /// </summary>
        public Shop CurShop { get { return Settings.Instance.CurrentShop; } }

        /// <summary>
        /// Builds one closed figure from the dots' top-left corners: the first dot is the start
        /// point, each later dot adds a line segment, and after the last dot a segment back to the
        /// first closes it. For dots A, B, C, D the figure runs A, B, C, D, A. An empty list gives
        /// an empty figure, and a single dot gives a start point with no segments.
        /// </summary>
        private PathGeometry CreateGeo(ObservableCollection<Ellipse> AreaPoints)
        {
            PathGeometry myPathGeometry = new PathGeometry();
            try
            {
                PathFigure newFigure = new PathFigure();
                PathSegmentCollection PointsConnect = new PathSegmentCollection();
                for (int i = 0; i < AreaPoints.Count; i++)
                {
                    if (i == 0)
                    {
                        newFigure.StartPoint = new Point(AreaPoints[i].Margin.Left, AreaPoints[i].Margin.Top);
                    }
                    else
                    {
                        PointsConnect.Add(new LineSegment(new Point(AreaPoints[i].Margin.Left, AreaPoints[i].Margin.Top), true));
                        if (i == AreaPoints.Count - 1)
                        {
                            PointsConnect.Add(new LineSegment(new Point(AreaPoints[0].Margin.Left, AreaPoints[0].Margin.Top), true));
                        }
                    }
                }
                newFigure.Segments = PointsConnect;
                PathFigureCollection newFigures = new PathFigureCollection();
                newFigures.Add(newFigure);
                myPathGeometry.Figures = newFigures;
            }
            catch (Exception e)
            {
                //Else geo is empty
            }
            // If building failed, the returned geometry may have no figures.
            return myPathGeometry;
        }

        /// <summary>
        /// Fixes the current dot, snapping it to the nearest vertex of any area whose fill contains
        /// it, ends the previous line there and starts a new red line from it, then creates a new
        /// dot that is not yet on the canvas. The new line is not added here; OnPreviewMLBD adds
        /// it. On the first call, with no dot yet, only the new dot is made.
        /// </summary>
        private void InitGeo()
        {
            if (CurPoint != null)
            {
                Point? SnappPoint = null;
                foreach (object Child in PaintCanvas.Children)
                {
                    if (Child is Path)
                    {
                        // Only areas containing the dot's top-left corner are searched; every
                        // line-segment and polyline point in them competes, but a figure's
                        // StartPoint is never a candidate.
                        if ((Child as Path).Data.FillContains(new Point(CurPoint.Margin.Left, CurPoint.Margin.Top)))
                        {
                            foreach (PathFigure Figure in ((Child as Path).Data as PathGeometry).Figures)
                            {
                                foreach (PathSegment Segment in Figure.Segments)
                                {
                                    if (Segment is LineSegment)
                                    {
                                        if (!SnappPoint.HasValue)
                                        {
                                            SnappPoint = new Point(((LineSegment)Segment).Point.X, ((LineSegment)Segment).Point.Y);
                                        }
                                        else
                                        {
                                            // Squared distances are compared, which gives the same
                                            // order as real distances without a square root.
                                            double NewDist = Math.Pow(CurPoint.Margin.Left - ((LineSegment)Segment).Point.X, 2) + Math.Pow(CurPoint.Margin.Top - ((LineSegment)Segment).Point.Y, 2);
                                            double OldDist = Math.Pow(CurPoint.Margin.Left - SnappPoint.Value.X, 2) + Math.Pow(CurPoint.Margin.Top - SnappPoint.Value.Y, 2);
                                            if (NewDist < OldDist)
                                            {
                                                SnappPoint = new Point(((LineSegment)Segment).Point.X, ((LineSegment)Segment).Point.Y);
                                            }
                                        }
                                    }
                                    else if (Segment is PolyLineSegment)
                                    {
                                        foreach (Point aPoint in ((PolyLineSegment)Segment).Points)
                                        {
                                            if (!SnappPoint.HasValue)
                                            {
                                                SnappPoint = aPoint;
                                            }
                                            else
                                            {
                                                double NewDist = Math.Pow(CurPoint.Margin.Left - aPoint.X, 2) + Math.Pow(CurPoint.Margin.Top - aPoint.Y, 2);
                                                double OldDist = Math.Pow(CurPoint.Margin.Left - SnappPoint.Value.X, 2) + Math.Pow(CurPoint.Margin.Top - SnappPoint.Value.Y, 2);
                                                if (NewDist < OldDist)
                                                {
                                                    SnappPoint = aPoint;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The fixed dot and the line it ends turn black; only the live cursor dot and line
                // stay red.
                CurPoint.Fill = new SolidColorBrush(Colors.Black);
                if (CurLine != null)
                    CurLine.Stroke = new SolidColorBrush(Colors.Black);
                if (SnappPoint.HasValue)
                {
                    // Moving the dot onto the vertex makes the new polygon's corner coincide with
                    // the existing area's corner.
                    CurPoint.Margin = new Thickness(SnappPoint.Value.X, SnappPoint.Value.Y, 0, 0);
                    if (CurLine != null)
                    {
                        // Line ends sit at the dot's centre, half the 10-unit dot size past its
                        // top-left corner.
                        CurLine.X2 = SnappPoint.Value.X + (CurPoint.Width / 2);
                        CurLine.Y2 = SnappPoint.Value.Y + (CurPoint.Height / 2);
                    }
                    CurLine = new Line() { Stroke = new SolidColorBrush(Colors.Red), X1 = SnappPoint.Value.X + (CurPoint.Width / 2), X2 = SnappPoint.Value.X + (CurPoint.Width / 2), Y1 = SnappPoint.Value.Y + (CurPoint.Height / 2), Y2 = SnappPoint.Value.Y + (CurPoint.Height / 2), StrokeThickness = 2 };
                }
                else
                {
                    CurLine = new Line() { Stroke = new SolidColorBrush(Colors.Red), X1 = CurPoint.Margin.Left + (CurPoint.Width / 2), X2 = CurPoint.Margin.Left + (CurPoint.Width / 2), Y1 = CurPoint.Margin.Top + (CurPoint.Height / 2), Y2 = CurPoint.Margin.Top + (CurPoint.Height / 2), StrokeThickness = 2 };
                }
            }

            // The new dot joins the canvas on the next mouse move, in OnPreviewMove.
            CurPoint = new Ellipse() { Fill = new SolidColorBrush(Colors.Red), Width = 10, Height = 10 };
        }

        public AreaPainter()
        {
            InitializeComponent();

            // Any UpdateAreas message rebuilds the canvas from the current shop, as on load.
            Messenger.Default.Register<GalaSoft.MvvmLight.Messaging.GenericMessage<Messages>>(this, m => { if (m.Content.Equals(Messages.UpdateAreas)) OnLoaded(null, null); });
        }

        /// <summary>
        /// Right click: setting IsPainting false drops the cursor dot, setting SelectedArea null
        /// resets the old path's colours, then every dot and line is removed while area paths stay.
        /// </summary>
        private void OnPreviewMRBD(object sender, MouseButtonEventArgs e)
        {
            IsPainting = false;
            SelectedArea = null;
            // Removal goes through a separate list because the canvas children cannot be changed
            // while they are being enumerated.
            List<UIElement> HelpElements = new List<UIElement>();
            foreach (UIElement Child in PaintCanvas.Children)
            {
                if (Child is Line || Child is Ellipse)
                {
                    HelpElements.Add(Child);
                }
            }
            foreach (UIElement Child in HelpElements)
            {
                PaintCanvas.Children.Remove(Child);
            }
        }

        /// <summary>
        /// Left click; while painting it either closes the polygon or fixes another dot, otherwise
        /// it selects the area under the mouse.
        /// </summary>
        private void OnPreviewMLBD(object sender, MouseButtonEventArgs e)
        {
            if (IsPainting && CurPoint != null)
            {
                // The ellipses include the live cursor dot, which OnPreviewMove added last, so
                // after three fixed dots the count is four.
                ObservableCollection<Ellipse> Points = new ObservableCollection<Ellipse>();
                foreach (UIElement Child in PaintCanvas.Children)
                {
                    if (Child is Ellipse)
                    {
                        Points.Add(Child as Ellipse);
                    }
                }
                if (Points.Count > 1)
                {
                    Ellipse FirstPoint = Points.FirstOrDefault();
                    // The cursor counts as near the first dot when its corner lies strictly within
                    // one dot width and height of the first dot's corner, that is within 10 units
                    // on each axis.
                    if ((FirstPoint.Margin.Left - FirstPoint.Width) < CurPoint.Margin.Left && (FirstPoint.Margin.Left + FirstPoint.Width) > CurPoint.Margin.Left &&
                        (FirstPoint.Margin.Top - FirstPoint.Height) < CurPoint.Margin.Top && (FirstPoint.Margin.Top + FirstPoint.Height) > CurPoint.Margin.Top)
                    {
                        // With fixed dots P1, P2, P3 and the cursor near P1 the count is 4 and a
                        // shape is built; with only P1, P2 and the cursor the count is 3 and the
                        // drawing is discarded without a shape.
                        if (Points.Count > 3)
                        {
                            // The cursor is set onto the first dot, so the polygon's last vertex
                            // repeats its start.
                            CurPoint.Margin = new Thickness(FirstPoint.Margin.Left, FirstPoint.Margin.Top, 0, 0);
                            Path FinalShape = new Path();
                            FinalShape.Stroke = System.Windows.Media.Brushes.Black;
                            FinalShape.StrokeThickness = 2;
                            FinalShape.Data = CreateGeo(Points);
                            FinalShape.Fill = System.Windows.Media.Brushes.White;
                            // Shifting the path by 5, half a dot, lines its outline up with the
                            // dots' centres, as OnLoaded does for saved areas.
                            FinalShape.Margin = new Thickness(FinalShape.Margin.Left + 5, FinalShape.Margin.Top + 5, 0, 0);
                            // The shape is kept only when an area is selected; its geometry object
                            // becomes that area's Data, so later matching by Data finds this path.
                            if (SelectedArea != null)
                            {
                                PaintCanvas.Children.Add(FinalShape);
                                SelectedArea.Data = (FinalShape.Data as PathGeometry);
                            }
                        }
                        // OnPreviewMRBD clears the selection, so it is saved and set again
                        // afterwards; setting it again runs CoerceArea, which highlights the new
                        // path.
                        Area HelpArea = SelectedArea;
                        OnPreviewMRBD(null, null);
                        SelectedArea = HelpArea;
                        return;
                    }
                }
                // No closing: the clicked dot is fixed and a new rubber-band line is started from
                // it.
                InitGeo();
                if (CurLine != null)
                    PaintCanvas.Children.Add(CurLine);
            }
            else if (!IsPainting)
            {
                foreach (object Child in PaintCanvas.Children)
                {
                    if (Child is Path)
                    {
                        // Every path containing the click is checked; where paths overlap, each
                        // new selection makes CoerceArea reset the previous path, so the last
                        // match ends up selected and red.
                        if ((Child as Path).Data.FillContains(new Point(e.GetPosition(PaintCanvas).X, e.GetPosition(PaintCanvas).Y)))
                        {
                            // The area is looked up through its shared Data object; if none
                            // matches, SelectedArea becomes null while the path is still painted
                            // red.
                            SelectedArea = CurShop.AreaCollection.FirstOrDefault(a => a.Data.Equals((Child as Path).Data));

                            (Child as Path).Stroke = new SolidColorBrush(Colors.Red);
                            (Child as Path).Fill = new SolidColorBrush(Color.FromRgb(235, 235, 235));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// While painting, keeps the cursor dot centred on the mouse and stretches the live line to
        /// it; the dot is added to the canvas on the first move after each InitGeo.
        /// </summary>
        private void OnPreviewMove(object sender, MouseEventArgs e)
        {
            if (IsPainting)
            {
                if (!PaintCanvas.Children.Contains(CurPoint))
                {
                    PaintCanvas.Children.Add(CurPoint);
                }
                CurPoint.Margin = new Thickness(e.GetPosition(PaintCanvas).X - CurPoint.Width / 2, e.GetPosition(PaintCanvas).Y - CurPoint.Height / 2, 0, 0);
                if (CurLine != null)
                {
                    CurLine.X2 = e.GetPosition(PaintCanvas).X;
                    CurLine.Y2 = e.GetPosition(PaintCanvas).Y;
                }
            }
        }

        /// <summary>
        /// Rebuilds the canvas from the current shop: all children, dots and lines included, are
        /// removed and each Area gets a black-on-white path.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            try
            {
                PaintCanvas.Children.Clear();
                foreach (Area CurArea in CurShop.AreaCollection)
                {
                    Path AreaPath = new Path();
                    AreaPath.Stroke = System.Windows.Media.Brushes.Black;
                    AreaPath.StrokeThickness = 2;
                    // The path's Data is set to the Area's own Data object, and CoerceArea and the
                    // selection lookup match paths to areas through it.
                    AreaPath.Data = CurArea.Data;
                    AreaPath.Fill = System.Windows.Media.Brushes.White;
                    AreaPath.Margin = new Thickness(AreaPath.Margin.Left + 5, AreaPath.Margin.Top + 5, 0, 0);
                    PaintCanvas.Children.Add(AreaPath);
                }
            }
            catch (Exception ex)
            {
                //No Arreas for Current Shop
            }
        }

    }
}
