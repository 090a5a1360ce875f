// Stands in for DOTween: only its namespace is imported.
namespace DG.Tweening { }
