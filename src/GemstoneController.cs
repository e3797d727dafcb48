using UnityEngine;

public class GemstoneController : MonoBehaviour
{
    public float cooldown = 0.5f;
    private float currentTime;
    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        // Fire1 is read only once the countdown reaches zero or below. With a 0.5 cooldown, Effekt
        // runs at most about twice per second while the button is held.
        if(currentTime > 0)
        {
            currentTime -= Time.deltaTime;
            return;
        }
        if (Input.GetButton("Fire1"))
        {
            currentTime = cooldown;
            Effekt();
        }
    }

    public virtual void Effekt()
    {

    }
}
