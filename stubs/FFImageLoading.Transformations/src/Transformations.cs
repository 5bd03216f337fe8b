// Stand-in for FFImageLoading.Transformations: the XAML only declares its namespace, so it
// holds no types.
