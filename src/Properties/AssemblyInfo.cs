using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("ServiceSoftware.Tests")]
