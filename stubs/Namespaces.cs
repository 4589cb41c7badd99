// Stand-in: namespaces that the project's files only import (Unity.Mathematics, Unity.Barracuda,
// UnityEngine.UI, UnityEngine.Assertions, UnityEngine.SocialPlatforms.GameCenter,
// RosMessageTypes.Std, RosMessageTypes.Geometry, Unity.Robotics.ROSTCPConnector, and
// System.Net.Configuration, which current .NET lacks). Each holds one empty internal class so
// that the namespace exists for the importing files.
namespace Unity.Mathematics { internal class Namespace { } }
namespace Unity.Barracuda { internal class Namespace { } }
namespace UnityEngine.UI { internal class Namespace { } }
namespace UnityEngine.Assertions { internal class Namespace { } }
namespace UnityEngine.SocialPlatforms.GameCenter { internal class Namespace { } }
namespace RosMessageTypes.Std { internal class Namespace { } }
namespace RosMessageTypes.Geometry { internal class Namespace { } }
namespace System.Net.Configuration { internal class Namespace { } }
