/*
 * Base Unity component: Awake optionally keeps the GameObject alive across scene loads, then sets
 * IsAwaken; every other Unity message handler is an empty virtual hook for subclasses.
 */
using UnityEngine;

public class BaseMediator : MonoBehaviour
{
    public bool IsAwaken
    {
        get; protected set;
    }
 
    public bool doNotDestroy = false;

    public virtual void Awake() {
        if (doNotDestroy) {
            DontDestroyOnLoad(gameObject);
        }
        // An override of Awake that skips base.Awake leaves IsAwaken false.
        IsAwaken = true;
    }

    public virtual void Start() {

    }

    public virtual void Update() {                

    }

    public virtual void LateUpdate () {
        
    }

    public virtual void OnTriggerEnter(Collider collider) { 

    }

    public virtual void OnTriggerExit (Collider collider) {

    }

    public virtual void OnCollisionEnter(Collision collision) {

    }

    public virtual void OnCollisionExit(Collision collision) {               
         
    }

    public virtual void OnCollisionStay(Collision collision) {

    }
}
