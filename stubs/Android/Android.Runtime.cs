// Stand-in for Mono.Android's runtime glue and for namespaces the code only names in using directives.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
	[AttributeUsage(AttributeTargets.All)] public sealed class GeneratedEnumAttribute : Attribute { }
}
namespace Android.Renderscripts { internal static class Namespace { } }
namespace Org.Json { internal static class Namespace { } }
namespace Xamarin.Google.Android.Material.Chip { internal static class Namespace { } }
namespace AndroidX.CoordinatorLayout.Widget { internal static class Namespace { } }
