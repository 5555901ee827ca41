/*
 * Test behaviour that records the screen's current resolution at start and then looks up the scene
 * objects named "worldspace", "left box" and "right box".
 */
using UnityEngine;


public class fighttest : MonoBehaviour
{

    private Resolution res;
    // Use this for initialization
    void Start()
    {
        res = Screen.currentResolution;
        loadCharactors();
    }

    // Update is called once per frame
    void Update()
    {
        // The stored resolution is replaced only when width and height both differ from it; a
        // change in just one dimension is ignored.
        if (res.width != Screen.currentResolution.width)
            if (res.height != Screen.currentResolution.height)
                res = Screen.currentResolution;
    }
    void loadCharactors()
    {
        GameObject binder = UnityEngine.GameObject.Find("worldspace");
        string[] avatarnames = new string[] { "Barbarian Character", "Blacksmith Character", "Fancy Character", "Knight Character", "Young Hero Character", "Noble Character", "Peasant Character", "Peasant Character", "Peasant Character", "Warrior Character" };
        int left_cont;
        int right_cont;
        // GameObject.Find returns null when no active object has that name, so this line needs an
        // active "left box" in the scene.
        left_cont = UnityEngine.GameObject.Find("left box").transform.childCount;
        for (int i = 0; i < left_cont; i++)
        {
            UnityEngine.GameObject.Find("left box").transform.GetChild(i);
        }
        right_cont = UnityEngine.GameObject.Find("right box").transform.childCount;
        for (int i = 0; i < right_cont; i++)
        {
            UnityEngine.GameObject.Find("right box").transform.GetChild(i);
        }
    }

}
