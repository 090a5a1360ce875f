// Stands in for MaterialUI: only its namespace is imported.
namespace MaterialUI { }
