using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Halo3StatisticsViewer.Properties
{
	[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(Halo3StatisticsViewer.Properties.Resources.resourceMan, null))
				{
					ResourceManager resourceManager = new ResourceManager("Halo3StatisticsViewer.Properties.Resources", typeof(Halo3StatisticsViewer.Properties.Resources).Assembly);
					Halo3StatisticsViewer.Properties.Resources.resourceMan = resourceManager;
				}
				return Halo3StatisticsViewer.Properties.Resources.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return Halo3StatisticsViewer.Properties.Resources.resourceCulture;
			}
			set
			{
				Halo3StatisticsViewer.Properties.Resources.resourceCulture = value;
			}
		}

		internal static Bitmap Locked
		{
			get
			{
				object @object = Halo3StatisticsViewer.Properties.Resources.ResourceManager.GetObject("Locked", Halo3StatisticsViewer.Properties.Resources.resourceCulture);
				return (Bitmap)@object;
			}
		}
	}
}
