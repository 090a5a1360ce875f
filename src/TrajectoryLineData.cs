using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// What the guide line needs to draw: one point list per segment, kept in step with lineLength and
/// lineVertexCount.
/// </summary>
public struct TrajectoryLineData
{ // toda la data para la linea, visual
    public List<List<Vector3>> linePoints;  //puntos de linea, //este son los puntos visuales que utiliza la linea para graficarse
    public List<float> lineLength;
    public List<int> lineVertexCount;
    /// <summary>
    /// Where the end indicator of the guide line is placed.
    /// </summary>
    public Vector2 indicatorPosition;

    public TrajectoryLineData(List<List<Vector3>> _linePoints, List<float> _lineLength, List<int> _lineVertexCount, Vector2 _indicatorPosition)
    {
        linePoints = _linePoints;
        lineLength = _lineLength;
        lineVertexCount = _lineVertexCount;
        indicatorPosition = _indicatorPosition;
    }

}
