namespace Xamarin.Forms
{
    /// <summary>
    /// Marks a constructor parameter that a XAML attribute of that name fills when the page is
    /// compiled (Xamarin.Forms keeps its own one internal), as DragDropListView's CachingStrategy.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Parameter)]
    internal sealed class ParameterAttribute : System.Attribute
    {
        public ParameterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
