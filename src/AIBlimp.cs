/*
 * Drives a computer-controlled airship that only the server or an unconnected game simulates. It
 * drifts toward a random heading picked every few seconds, turns round after hitting a wall, and
 * fires a ballistic missile at the nearest player in range. Shooting stops the wandering until no
 * player is found. Die arrives as an RPC on every peer, hides the ship and brings it back at a
 * random place after respawnTimer seconds.
 */
using UnityEngine;
using System.Collections;

public class AIBlimp : MonoBehaviour
{
    // Movement
    public float speed = 100f;
    /// <summary>
    /// Used both as the seconds between new headings and as the Slerp rate toward the current
    /// heading.
    /// </summary>
    public float directionChangeInterval = 1f;
    public float maxHeadingChange = 30f;
    private Rigidbody rb;
    private float yRot;
    private Vector3 targetRotation;
    /// <summary>
    /// 1 flies forward, -1 backs away after a wall hit.
    /// </summary>
    private float direction;
    
    // Combat
    public int collisionDamage = 5;
    public float shotRange = 1000f;
    public float shotDelay = 3f;
    public GameObject missilePrefab;
    public Transform shotSpot;
    public LayerMask playerLayer;
    private Vector3 target;
    private float closest;
    private float timer;
    
    public bool wander = true;
    private bool isDead;
    public float respawnTimer = 10f;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();

        yRot = Random.Range(0, 360);
        transform.eulerAngles = new Vector3(0, yRot, 0);

        direction = 1f;
        // Only the server or an unconnected game picks headings; clients get the ship's movement
        // through networking.
        if (!Network.isClient)
        {
            StartCoroutine("NewHeading");
        }
    }
	
	void Update ()
    {
        if (Network.isClient) return;
        
        // Random Movement
	    if (wander)
	    {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(targetRotation), Time.deltaTime * directionChangeInterval);
            rb.velocity = transform.forward * direction * speed;
        }
        
        // Shooting
	    target = Vector3.zero;
	    Collider[] shotTargets = Physics.OverlapSphere(transform.position, shotRange, playerLayer);
	    
	    if (shotTargets.Length > 0)
	    {
	        target = shotTargets[0].transform.position;
	    }
	    
	    closest = Vector3.Distance(transform.position, target);
        // Starts at index 1 because the first hit already seeded target and closest.
        for (int i = 1; i < shotTargets.Length; i++)
        {
	        if (Vector3.Distance(transform.position, shotTargets[i].transform.position) < closest)
	        {
	            target = shotTargets[i].transform.position;
	            closest = Vector3.Distance(transform.position, target);
	        }
	    }

	    if (target != Vector3.zero && !isDead)
	    {
	        float height = target.y - transform.position.y;

	        // Engages only targets from 400 units below to 150 units above the ship; the shot
	        // timer runs only while a target is inside this window.
	        if (height < 150 && height > -400)
	        {
	            timer += Time.deltaTime;
	            // Looking at the target at the ship's own height keeps the ship level.
	            Vector3 lookTarget = new Vector3(target.x, transform.position.y, target.z);
	            transform.LookAt(lookTarget);
	            
	            if (timer >= shotDelay)
	            {
	                timer = 0;
	                Shoot();
	            }
	        }
	    }
	    else if (!isDead)
	    {
	        // Wandering resumes once no player is found; a dead ship waits for Respawn.
	        wander = true;
	    }
    }

    void OnCollisionEnter(Collision other)
    {
        if (Network.isClient) return;
        
        // Random Movement
	    if (other.gameObject.CompareTag("Wall"))
	    {
	        // Backs away at once, then Rotate180 turns the ship after 3 seconds, while NewHeading
	        // is restarted so its own 3-second wait ends with direction back at 1.
	        direction = -1;
	        StartCoroutine("Rotate180");
	        StopCoroutine("NewHeading");
	        StartCoroutine("NewHeading");
	    }

        // Combat
	    else if (other.transform.root.GetComponent<NetworkView>() != null && other.gameObject.CompareTag("Player"))
	    {
	        Player player = other.gameObject.GetComponentInChildren<Player>();
	        if (player != null)
	        {
	            // An empty string is sent where a cannonball sends its owner.
	            player.GetComponent<NetworkView>().RPC("TakeDamage", RPCMode.All, collisionDamage, string.Empty);
	        }
	    }
    }

    IEnumerator Rotate180()
    {
        yield return new WaitForSeconds(3);
        transform.Rotate(transform.up, 180f);
        yRot = Random.Range(0, 360);
    }

    IEnumerator NewHeading()
    {
        yield return new WaitForSeconds(3);
        direction = 1;

        while (true)
        {
            NewHeadingRoutine();
            yield return new WaitForSeconds(directionChangeInterval);
        }
    }

    void NewHeadingRoutine()
    {
        // Clamping keeps the pick within 0 to 360: for yRot 10 and maxHeadingChange 30 the range
        // is 0 to 40, and for yRot 350 it is 320 to 360.
        float floor = Mathf.Clamp(yRot - maxHeadingChange, 0, 360);
        float ceiling = Mathf.Clamp(yRot + maxHeadingChange, 0, 360);
        yRot = Random.Range(floor, ceiling);
        targetRotation = new Vector3(0, yRot, 0);
    }

    void Shoot()
    {
        // Halts the ship; Update stops setting wander velocity until wander is turned back on.
        wander = false;
        rb.velocity = Vector3.zero;
        
        GameObject bullet = Network.Instantiate(missilePrefab, shotSpot.position, shotSpot.rotation, 1) as GameObject;
        if (GetComponent<Collider>().enabled)
        {
            Physics.IgnoreCollision(bullet.GetComponent<Collider>(), GetComponent<Collider>());
        }
        bullet.GetComponent<Rigidbody>().velocity = BallisticVel();
    }
    
    Vector3 BallisticVel()
    {
        // Aims at 45 degrees: the flat direction gets an equal vertical part, and the speed comes
        // from the range formula R = v² sin(2θ) / g. For a target 100 units away at the same
        // height and default gravity, v = sqrt(100 × 9.81) ≈ 31.3.
        Vector3 direction = target - transform.position;
	    
        float h = direction.y;
	    direction.y = 0;
	    float distance = direction.magnitude;
	    
        float angle = 45 * Mathf.Deg2Rad;
        direction.y = distance * Mathf.Tan(angle);
        // Since tan 45° is 1, this adds the height difference: a target 50 units below and 100
        // away gives a distance of 50.
        distance += (h / Mathf.Tan(angle));
 
        // Clamping at zero keeps the square root from getting a negative number when the target is
        // far below.
        distance = Mathf.Clamp(distance, 0f, shotRange);
	    
        float velocity = Mathf.Sqrt(distance * Physics.gravity.magnitude / Mathf.Sin(2 * angle));
        return velocity * direction.normalized;
    }
    
    [RPC]
    public void Die()
    {
        // isDead stops Update from aiming and shooting, and wander false stops its movement.
        isDead = true;
        wander = false;
        GetComponentInChildren<MeshRenderer>().enabled = false;
        GetComponent<Collider>().enabled = false;
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;
        StartCoroutine("Respawn");
    }
    
    IEnumerator Respawn()
    {
        yield return new WaitForSeconds(respawnTimer);

        Vector3 respawnPosition = new Vector3(Random.Range(-1800, 1800), Random.Range(400, 1200), Random.Range(-1800f, 1800f));
        transform.position = respawnPosition;

        isDead = false;
        wander = true;
        GetComponentInChildren<MeshRenderer>().enabled = true;
        GetComponent<Collider>().enabled = true;
    }
}
