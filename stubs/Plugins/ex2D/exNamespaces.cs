// Stands in for the ex2D (v1) plugin's namespaces that the scripts import with `using`
// (ex2D, ex2D.Math, ex2D.UI, ex2D.Detail); the ex2D components themselves live in the global namespace.
// A namespace reaches another assembly only with a type in it, hence one empty marker each.
namespace ex2D { internal static class Marker { } }
namespace ex2D.Math { internal static class Marker { } }
namespace ex2D.UI { internal static class Marker { } }
namespace ex2D.Detail { internal static class Marker { } }
