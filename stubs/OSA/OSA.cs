// Stands in for Optimized ScrollView Adapter: only its namespace is imported.
namespace Com.TheFallenGames.OSA.CustomParams { }
