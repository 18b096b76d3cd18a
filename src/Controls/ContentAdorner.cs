/*
 * Draws one templated ContentControl over an adorned element in the element's adorner layer,
 * shifted by an adjustable offset. The constructor puts the child into the logical and visual
 * tree, the visual-child overrides report it as the only child, and measure and arrange pass sizes
 * straight through to it. Setting PlacementOffset asks the layer to update, so the layer asks
 * GetDesiredTransform again and the new shift shows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AudioRecorderFree.Controls
{

  public class ContentAdorner : Adorner
  {

    ContentControl m_child;
    Point m_placementOffset = new Point(0, 0);

    public ContentAdorner(UIElement adornedElement, DataTemplate contentTemplate)
      : base(adornedElement)
    {

      m_child = new ContentControl();
      m_child.ContentTemplate = contentTemplate;

      // Hit testing is off so mouse input reaches the adorned element beneath the overlay.
      this.IsHitTestVisible = false;

      this.AddLogicalChild(m_child);
      this.AddVisualChild(m_child);

    }

    public void setContentTemplate(DataTemplate contentTemplate)
    {
      m_child.ContentTemplate = contentTemplate;
    }

    public object Content
    {
      get
      {
        return m_child.Content;
      }
      set
      {
        m_child.Content = value;
      }
    }

    public Point PlacementOffset
    {
      get
      {
        return m_placementOffset;
      }
      set
      {
        m_placementOffset.X = value.X;
        m_placementOffset.Y = value.Y;
        // Before the adorner is added to a layer, Parent is not an AdornerLayer, so the offset is
        // only stored and is applied the next time the layer asks for the transform.
        AdornerLayer parent = Parent as AdornerLayer;
        if (parent != null)
        {
          parent.Update(AdornedElement);
        }
      }
    }

    public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
    {
      GeneralTransformGroup result = new GeneralTransformGroup();
      result.Children.Add(base.GetDesiredTransform(transform));
      // The translation is added after the base transform, so an offset of (10, -5) moves the
      // content 10 right and 5 up from its normal place over the element.
      result.Children.Add(new TranslateTransform(m_placementOffset.X, m_placementOffset.Y));
      return result;
    }

    protected override Visual GetVisualChild(int index)
    {
      // The index is ignored because VisualChildrenCount is always 1.
      return m_child;
    }

    protected override int VisualChildrenCount
    {
      get { return 1; }
    }

    protected override Size MeasureOverride(Size constraint)
    {
      m_child.Measure(constraint);
      return m_child.DesiredSize;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
      m_child.Arrange(new Rect(finalSize));
      return finalSize;
    }
  }
}
