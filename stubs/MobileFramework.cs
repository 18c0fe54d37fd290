// Stand-in for the MobileFramework library that MbeaconManager.cs names in a using; nothing of it
// is called, so it holds only the namespace.
namespace MobileFramework { }
