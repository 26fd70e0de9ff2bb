/*
 * Holds one sensor slot's label and value text meshes, which StatusTray rewrites.
 */
using UnityEngine;

public class SensorField : MonoBehaviour {

    public tk2dTextMesh labelTextMesh;
    public tk2dTextMesh valueTextMesh;
}
