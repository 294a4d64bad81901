// Stand-in for Windows Phone namespaces that the core names only in using lines; it uses nothing
// from them, so they are declared empty.
namespace System.Windows.Controls { }
namespace System.Windows.Ink { }
namespace System.Windows.Media.Animation { }
namespace Microsoft.Phone.Shell { }
namespace Microsoft.Phone.Controls.Primitives { }
namespace Microsoft.Xna.Framework { }
