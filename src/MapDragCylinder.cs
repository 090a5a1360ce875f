using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Rotates this object about X to match the map scroll, and keeps only the map module under the
/// current angle and its two neighbours active.
/// </summary>
public class MapDragCylinder : MonoBehaviour
{
    
    public float maxAngle = 240f;
    public float minAngle;
    public float scrollSpeedFactor = 1.5f;
    public ScrollRect scrollRect;
    /// <summary>
    /// Module i is shown when the angle falls in the range that starts at angles[i], so both lists
    /// must line up index by index.
    /// </summary>
    public List<GameObject> modules; // Los módulos del mapa deben estar ordenados, el último nivel debe ser el más bajo
    public List<float> angles; // Los ángulos en los que se posicionan los módulos. Este de estar ordenado a la inversa de los módulos
    private List<GameObject> activeModules = new List<GameObject>(); // Los módulos que están siendo usados en este instante
	
	void OnEnable () {
        RectTransform sTrans = scrollRect.content.GetComponent<RectTransform>(); // Elastica el scroll del mapa
        // Content height is maxAngle * scrollSpeedFactor, so with the defaults 240 * 1.5 = 360
        // units of scrolling cover the full rotation.
        sTrans.sizeDelta = new Vector2(sTrans.sizeDelta.x, maxAngle * scrollSpeedFactor);
    }

    void Start()
    {
        // Starts at the bottom of the scroll, which maps to minAngle.
        scrollRect.verticalNormalizedPosition = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        // Obtiene el Ángulo de la escena en este momento, gira la tuerca de la escena
        float actualValue = GetActualAngle();
        // The angle is negated so that scrolling up tips the scene toward the viewer.
        Vector3 rot = new Vector3( -actualValue, 0f, 0f);

        // Control de Módulos
        ActivateVisibleModules(actualValue < 0f ? 0f : actualValue);

        transform.rotation = Quaternion.Euler(rot);
	}

    /// <summary>
    /// Maps the normalized scroll position to an angle, including overscroll past either end while
    /// the ScrollRect is bouncing.
    /// </summary>
    public float GetActualAngle()
    {
        if (scrollRect.verticalNormalizedPosition >= 0 && scrollRect.verticalNormalizedPosition <= 1)
        {
            // la posición del scrollbar está entre 0 y 1. Devolvemos la posición actual
            return MathUtils.Remap(scrollRect.verticalNormalizedPosition, 0f, 1f, minAngle, maxAngle);
        }
        else if (scrollRect.verticalNormalizedPosition < 0)
        {
            // La posición está entre - releastiseFactor y 0. Devolvemos el valor proporcional al ángulo concreto
            return MathUtils.Remap(scrollRect.verticalNormalizedPosition, -1f, 0f, minAngle - 60, minAngle);
        }
        else
        {
            // la posición está entre 1 y 1 + releastiseFactor. Devolvemos el valor proporcional al ángulo concreto
            return MathUtils.Remap(scrollRect.verticalNormalizedPosition, 1, 2, maxAngle, maxAngle + 120);
        }
    }

    /// <summary>
    /// Every module that was active before and is not neighbour-of-index now gets switched off at
    /// the end, so only up to three modules stay active.
    /// </summary>
    public void ActivateVisibleModules(float angle)
    {

        List<GameObject> modulesToDeactivate = new List<GameObject>();
        modulesToDeactivate.AddRange(activeModules);
        activeModules.Clear();

        int index = GetActualIndex(angle); // El índice es el índice en la lista angles que está posición
        // An angle below angles[0] has no module; the previous set is dropped from tracking but
        // left active.
        if (index == -1)
        {
            Debug.Log("index is -1. Angle: " + angle);
            return;
        }
        // Los hijos de este índice y los índices previos irán apareciendo poco a poco
        GameObject tmpGO;
        if (index > 0)
        {
            tmpGO = modules[index - 1];
            ActivateModule(tmpGO, ref modulesToDeactivate);
        }

        tmpGO = modules[index];
        ActivateModule(tmpGO, ref modulesToDeactivate);
        
        // The bound is checked against angles.Count, so modules must hold at least as many entries
        // as angles.
        if (index + 1 < angles.Count)
        {
            tmpGO = modules[index + 1];
            ActivateModule(tmpGO, ref modulesToDeactivate);
        }

        for (int i = 0; i < modulesToDeactivate.Count; i++)
        {
            modulesToDeactivate[i].SetActive(false);
        }
    }

    public void ActivateModule(GameObject module, ref List<GameObject> modulesToDeactivate)
    {
        module.SetActive(true);
        activeModules.Add(module);
        if (modulesToDeactivate.Contains(module)) modulesToDeactivate.Remove(module);
    }

    /// <summary>
    /// Returns the last i whose range [angles[i], angles[i+1]) contains angle; the last entry is
    /// open-ended. Expects angles in ascending order; returns -1 below angles[0].
    /// </summary>
    public int GetActualIndex(float angle)
    {
        for (int i = 0; i < angles.Count; i++)
        {
            if (angles[i] <= angle)
            {
                if (i + 1 == angles.Count || angles[i + 1] > angle)
                {
                    return i;
                }
            }
        }
        return -1;
    }
}
