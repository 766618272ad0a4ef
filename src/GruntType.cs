using UnityEngine;

/// <summary>
/// Defines a grunt: what a kill pays, how often it is picked and the prefab walked on the path.
/// </summary>
public class GruntType : MonoBehaviour
{
    public Grunt Prefab;

    public float Income = 1;
    public float Chance = 1;

    /// <summary>
    /// Places a new grunt of this type at the start of the stage's path and registers it there.
    /// </summary>
    public Grunt Create(Stage stage)
    {
        Grunt grunt = Instantiate(Prefab, stage.World);
        grunt.Type = this;
        stage.AddItem(grunt);
        grunt.transform.position = stage.GetPath(0);
        return grunt;
    }
}
