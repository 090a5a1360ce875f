// Stands in for the Unity editor assembly: only its namespace is imported.
namespace UnityEditor { }
