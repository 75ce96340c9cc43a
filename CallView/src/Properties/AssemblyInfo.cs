using System.Runtime.CompilerServices;

// The tests reach the internal non-UI classes (LicenseParser, Filters).
[assembly: InternalsVisibleTo("CallView.Tests")]
