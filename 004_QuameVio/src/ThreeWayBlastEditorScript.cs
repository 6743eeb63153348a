/*
 * Shows the direction arrow only in the scene named by m_editorScene, and turns that arrow for the
 * rotation direction whenever the three-way blast bubble refreshes its art.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ThreeWayBlastEditorScript : MonoBehaviour {

    [SerializeField] private GameObject m_arrow = null;
    [SerializeField] private string m_editorScene = "SmurfsLevelEditor";
    // Use this for initialization
    void Start () {
        if (SceneManager.GetActiveScene().name == m_editorScene)
            m_arrow.SetActive(true);
        else
            m_arrow.SetActive(false);
    }
	
	// Update is called once per frame
	void Update () {
		
	}

    public void RotateArrowLeft()
    {
        Quaternion newArrowRotation = m_arrow.transform.localRotation;
        // Only the quaternion's z component is overwritten; x, y and w keep their current values.
        newArrowRotation.z = 180;
        m_arrow.transform.localRotation = newArrowRotation;
    }

    public void RotateArrowRight()
    {
        m_arrow.transform.localRotation = Quaternion.identity;
    }
}
