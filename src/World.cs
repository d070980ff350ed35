using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using SkyTraptors;

public class Item {

    public Otype objtype;
    public Oname oname;
    public int level;

    private static List<Item> itemlist = new List<Item>();
    /// <summary>
    /// Linear search by enum name; an unknown name is logged and falls back to Shield_wood.
    /// </summary>
    public static Oname find( string name )
    {
        foreach( Item i in itemlist )
        {
            if( name == i.oname.ToString() )
            {
                return i.oname;
            }
        }
        World.Log( "Oname doesn't exist {0}", name );
        return Oname.Shield_wood;
    }

    /// <summary>
    /// The first matching entry wins; an unlisted name returns Food.
    /// </summary>
    public static Otype get_type(Oname n)
    {
        foreach( Item i in itemlist )
        {
            if( i.oname == n )
            {
                return i.objtype;
            }
        }

        return Otype.Food;
    }

    /// <summary>
    /// Indexes by the enum's numeric value instead of searching, so entry n must sit at position n;
    /// an empty list or a larger value throws.
    /// </summary>
    public static int get_level(Oname n)
    {
        return itemlist[(int)n].level;
    }

    public Item( Oname oname, Otype objtype, int level )
    {
        this.oname = oname;
        this.level = level;
        this.objtype = objtype;
    }

    /// <summary>
    /// Must run before any lookup; a second call appends every entry again.
    /// </summary>
    public static void init()
    {
        itemlist.Add( new Item (Oname.Sword_copper, Otype.Sword,1 ));
        itemlist.Add( new Item (Oname.Sword_steel, Otype.Sword,2 ));
        itemlist.Add( new Item (Oname.Sword_diamond, Otype.Sword,3 ));
        itemlist.Add( new Item (Oname.Apple, Otype.Food,1 ));
        itemlist.Add( new Item (Oname.Shield_wood, Otype.Shield,1 ));
        itemlist.Add( new Item (Oname.Shield_diamond, Otype.Shield,2 ));
        itemlist.Add( new Item (Oname.Grenade, Otype.Powerup,1 ));
        // A second Apple entry, level 5; find and get_type stop at the first one.
        itemlist.Add( new Item (Oname.Apple, Otype.Food,5 ));
        itemlist.Add( new Item (Oname.Frog, Otype.Powerup,1 ));
        itemlist.Add( new Item (Oname.Jetpack, Otype.Powerup,1 ));
        itemlist.Add( new Item (Oname.Medkit, Otype.Powerup,1 ));
        itemlist.Add( new Item (Oname.Chest, Otype.Misc,1 ));
        itemlist.Add( new Item (Oname.Ball, Otype.Misc,1 ));
    }

    public static bool Floatit( Oname oname, Vector3 pos, string uid, Vector3 vel )
    {
        // Defaults to isreal true and isthrown false.
        return Floatit( oname, pos, uid, vel, true, false );
    }

    public static bool Floatit( Oname oname, Vector3 pos, string uid, Vector3 vel, bool isreal, bool isthrown )
    {
        return World.Floatit( oname, pos, uid, vel, isreal, isthrown );
    }
    
}

public class Anitem {

    public int nstack = 1;
    public Oname oname;
    public GameObject go;
    public Rigidbody rb;
    public string uid;
    public int rand;
    private Floating script;
    public float time;
    public float lastpos;
    public bool isexpire;
    public Vector3 position;
    public Vector3 recent;
    public bool isreal;
    public bool isthrown;

    /// <summary>
    /// go may be null, leaving rb and script null so every later call does nothing.
    /// </summary>
    public Anitem( Oname oname, GameObject go, string uid, bool isreal, bool isthrown )
    {
        this.isreal = isreal;
        this.isthrown = isthrown;
        this.oname = oname;
        this.go = go;
        if( go ) rb = go.GetComponent<Rigidbody>();
        this.uid = uid;

        if( go ) script = (Floating)go.GetComponent( typeof( Floating ));
        time = Time.time;

		stabilize();
    }

    public void moveto( Vector3 pos, Quaternion q )
    {
        if( rb )
        {
            rb.MovePosition( pos );
            rb.rotation = q;

			stabilize();
        }
    }

    public void setpos( Vector3 pos )
    {
        if( rb )
        {
            // Collisions stay off only around the move and the stop.
            rb.detectCollisions = false;
            rb.MovePosition( pos );

			stabilize();
            rb.detectCollisions = true;
        }
    }

    public void addforce( Vector3 f )
    {
        if( rb )
        {
            // VelocityChange of f minus the current velocity sets the velocity to exactly f,
            // whatever the mass: velocity (2,0,0) with f (0,5,0) adds (-2,5,0).
            rb.AddForce( f - rb.velocity, ForceMode.VelocityChange );
        }
    }

	void stabilize()
	{
		if( rb ) rb.velocity = Vector3.zero;
		if( rb ) rb.angularVelocity = Vector3.zero;
	}

    public void bounce()
    {
        if( script )
        script.bounce();
    }
    
}

/// <summary>
/// Orders by the enum value of oname; a null item throws.
/// </summary>
internal class AnitemCompare : IComparer<Anitem> {
    public int Compare(Anitem x, Anitem y) {
        return x.oname.CompareTo( y.oname );
    }
}

public class Lodmod : MonoBehaviour {

    public float disable;

    private bool disabled;
    private int counter;

	void Start () {

	}

	void Update () {

        // Checks distance only on every tenth frame.
        counter++;
        if( counter < 10 ) return;
        counter = 0;

	    if( World.find_nearest( gameObject.transform.position ) > disable )
	    {
            // Children are toggled only when the state changes.
            if( !disabled ) setchildren( false );
            disabled = true;
            return;
        }
        
        if( disabled ) setchildren( true );
        
        disabled = false;
	}

    /// <summary>
    /// Only direct children; the one named lod0 gets the opposite state, so it shows while the rest
    /// are hidden.
    /// </summary>
    private void setchildren( bool t )
    {
        foreach( Transform child in transform )
        {
            bool tog = t;
            if( child.name == "lod0" )
                tog = !t;
                child.gameObject.SetActive( tog );
        }
    }

}
