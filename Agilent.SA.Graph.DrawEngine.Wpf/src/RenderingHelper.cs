using System.Windows;
using System.Windows.Media;

/// <summary>
/// Used by the drawing engine to force a re-rendering of one of the graph types.
/// </summary>
class RenderingHelper : DependencyObject
{
    /// <summary>
    /// internal counter to cause rendering to redo, written to an attached property
    /// in the graph.
    /// </summary>
    private static int s_last = 0;

    private RenderingHelper()
    { }

    /// <summary>
    /// The attached property defined for telling a specific graph to re-render
    /// </summary>
    public static DependencyProperty ForceRerenderProperty =
        DependencyProperty.RegisterAttached(
        "ForceRerender",
        typeof(int),
        typeof(RenderingHelper),
        new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// public interface to attached property
    /// </summary>
    public static int GetForceRerender(DependencyObject obj)
    {
        return (int)obj.GetValue(ForceRerenderProperty);
    }

    /// <summary>
    /// public interface to attached property
    /// </summary>
    public static void SetForceRerender(DependencyObject obj, int value)
    {
        obj.SetValue(ForceRerenderProperty, value);
    }

    /// <summary>
    /// Call this method to cause a graph to rerender at the next re-draw.
    /// </summary>
    /// <param name="target">The painted object that you want re-drawn</param>
    public static void InvalidateRender(Visual target)
    {
        // Each call writes a value different from the previous one, so the property always changes
        // and triggers a render. The counter is static and shared by every graph, and the
        // increment is not atomic.
        int iX = s_last++;
        SetForceRerender(target, iX);
    }

}
