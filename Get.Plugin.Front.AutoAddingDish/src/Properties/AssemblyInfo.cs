using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// The host keys the plugin's settings by this GUID.
[assembly: Guid("aaeb2ad5-60f3-4480-8880-2ee7d1595612")]
[assembly: InternalsVisibleTo("AutoAddingDish.Tests")]
