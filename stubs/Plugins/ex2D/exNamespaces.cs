// Stands in for the ex2D (v1) plugin's namespaces that the scripts import with `using`
// (ex2D, ex2D.Math, ex2D.UI, ex2D.Detail); the ex2D components themselves live in the global namespace.
namespace ex2D { }
namespace ex2D.Math { }
namespace ex2D.UI { }
namespace ex2D.Detail { }
