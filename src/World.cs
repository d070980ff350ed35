/*
 * Holds the game's shared state and glue: a static item table mapping each item name to its type
 * and level, Anitem wrapping a floating item's object and rigidbody, Lodmod switching child
 * objects by player distance, and the static World that owns the player list, the floating items,
 * the log and the network handlers. Local actions such as a drop, pickup, hit or open are sent as
 * commands through Network, and the do_ handlers apply received commands to the shared lists.
 * Item.init must run before any item lookup; World.Start does this and then creates the local
 * player.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using SkyTraptors;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

/// <summary>
/// One row of the item table: name, type and level. The static list below is filled by init and
/// searched in order by the lookups.
/// </summary>
public class Item {

    public Otype objtype;
    public Oname oname;
    public int level;

    private static List<Item> itemlist = new List<Item>();
    /// <summary>
    /// Compares name with each entry's enum name, case-sensitive; an unknown name is logged and
    /// Shield_wood is returned, so callers such as do_senddrop still get an item to float.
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
    /// Unlisted names fall back to Food. Apple is listed twice, both times as Food, so its type
    /// does not depend on which entry is hit.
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
    /// Searches like get_type; the first matching entry wins, an unlisted name throws.
    /// </summary>
    public static int get_level(Oname n)
    {
        // Apple is listed with level 1 and again with level 5; the level-1 entry comes first in
        // init, so get_level(Apple) returns 1.
        return itemlist.Find( i => i.oname == n ).level;
    }

    public Item( Oname oname, Otype objtype, int level )
    {
        this.oname = oname;
        this.level = level;
        this.objtype = objtype;
    }

    /// <summary>
    /// Adds without clearing the list, so a second call doubles every entry; lookups would still
    /// return the first match.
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
        itemlist.Add( new Item (Oname.Apple, Otype.Food,5 ));
        itemlist.Add( new Item (Oname.Frog, Otype.Powerup,1 ));
        itemlist.Add( new Item (Oname.Jetpack, Otype.Powerup,1 ));
        itemlist.Add( new Item (Oname.Medkit, Otype.Powerup,1 ));
        itemlist.Add( new Item (Oname.Chest, Otype.Misc,1 ));
        itemlist.Add( new Item (Oname.Ball, Otype.Misc,1 ));
    }

    /// <summary>
    /// Shorthand for a real float that is not thrown.
    /// </summary>
    public static bool Floatit( Oname oname, Vector3 pos, string uid, Vector3 vel )
    {
        return Floatit( oname, pos, uid, vel, true, false );
    }

    /// <summary>
    /// Forwards to World.Floatit, which refuses a uid that already floats.
    /// </summary>
    public static bool Floatit( Oname oname, Vector3 pos, string uid, Vector3 vel, bool isreal, bool isthrown )
    {
        return World.Floatit( oname, pos, uid, vel, isreal, isthrown );
    }
    
}

/// <summary>
/// A floating item: its object, the cached Rigidbody and Floating script, its uid, and the real and
/// thrown flags. The movement methods do nothing when the object has no Rigidbody, and bounce does
/// nothing without a Floating script.
/// </summary>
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

    public Anitem( Oname oname, GameObject go, string uid, bool isreal, bool isthrown )
    {
        this.isreal = isreal;
        this.isthrown = isthrown;
        this.oname = oname;
        this.go = go;
        // go may be null; then rb and script stay null and the methods below skip their work.
        if( go ) rb = go.GetComponent<Rigidbody>();
        this.uid = uid;

        if( go ) script = (Floating)go.GetComponent( typeof( Floating ));
        // Time.time at creation.
        time = Time.time;

		stabilize();
    }

    public void moveto( Vector3 pos, Quaternion q )
    {
        if( rb )
        {
            // MovePosition takes effect on the next physics step while the rotation is set at
            // once; clearing the motion leaves the item at rest where the message put it.
            rb.MovePosition( pos );
            rb.rotation = q;

			stabilize();
        }
    }

    public void setpos( Vector3 pos )
    {
        if( rb )
        {
            // Collisions are off only around the move and are turned back on before returning.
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
            // Subtracting the current velocity makes the VelocityChange set the velocity to f
            // rather than add to it: moving at (1,0,0) with f (0,5,0) applies (-1,5,0) and ends at
            // (0,5,0).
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
/// Orders items by the enum order of oname, so a sort groups items of the same kind together.
/// </summary>
internal class AnitemCompare : IComparer<Anitem> {
    public int Compare(Anitem x, Anitem y) {
        return x.oname.CompareTo( y.oname );
    }
}

/// <summary>
/// Switches this object's children by distance: while the nearest player is farther than disable,
/// the child named lod0 is shown and the others are hidden, and when a player comes within disable
/// the reverse holds.
/// </summary>
public class Lodmod : MonoBehaviour {

    /// <summary>
    /// Distance beyond which the lod0 child is used.
    /// </summary>
    public float disable;

    private bool disabled;
    private int counter;

	void Start () {

	}

	void Update () {

        // The check runs on every tenth frame; counter counts the frames in between.
        counter++;
        if( counter < 10 ) return;
        counter = 0;

	    // With no players find_nearest leaves the distance at float.MaxValue, so the object
	    // switches to lod0.
	    if( World.find_nearest( gameObject.transform.position ) > disable )
	    {
            // setchildren runs only when the state changes, not on every check.
            if( !disabled ) setchildren( false );
            disabled = true;
            return;
        }
        
        if( disabled ) setchildren( true );
        
        disabled = false;
	}

    private void setchildren( bool t )
    {
        foreach( Transform child in transform )
        {
            bool tog = t;
            // lod0 gets the opposite of its siblings: t false shows lod0 and hides every other
            // child.
            if( child.name == "lod0" )
                tog = !t;
                child.gameObject.SetActive( tog );
        }
    }

}

/// <summary>
/// The game's hub: the local player, the other players, the log and messages, the network
/// handlers, and the glue that Mode's game cycle and the menus call. Almost all of it is static.
/// </summary>
public class World : MonoBehaviour {

    /// <summary>
    /// The game cycle; Update drives it each frame and is_master asks it.
    /// </summary>
    public static Mode mode = new Mode();
    public static Network net;
    /// <summary>
    /// Every known player: me, robots made here, and players announced by others.
    /// </summary>
    public static List<Aplayer> playerlist = new List<Aplayer>();
    public static int teamid;
    public static int pingtime;
    public static bool force_hg;
    public static bool can_join_server;
    public static float gas_indicator;
    /// <summary>
    /// Local rating, loaded from PlayerPrefs in Start, changed by do_sendmmr, and sent with own
    /// hits and in send_me.
    /// </summary>
    public static int store_mmr = 2000;
    public static bool islook;

    // The player prefab is Prefabs/Player; it is also the default skin.
    static string PLAYER = "Player";
    static int version = 102; // even: odd versions use the old port
    static Aplayer me;
    /// <summary>
    /// Set by save_pid; 0 until then, so uids taken earlier by next_uid start with "0.".
    /// </summary>
    static int mypid;
    static string useralias = "";
    /// <summary>
    /// Counter behind next_uid; it only grows.
    /// </summary>
    static int uidcount;
    /// <summary>
    /// Counts robots made here; gives each robot its own name and pid.
    /// </summary>
    static int nrobots;
    static Uistuff ui;
    static InterstitialAdsButton ads;
    static bool islocal;
    static bool isopen;
    static bool iscontinue;
    static bool looking;
    static bool inmenu;
    static bool istouch;
    static bool autohit = false;
    static bool isfp = true;
    /// <summary>
    /// Numbers each keepalive sent.
    /// </summary>
    static int keepcount;
    /// <summary>
    /// Time of the next keepalive.
    /// </summary>
    static float nextkeep;
    static float nextwho;
    /// <summary>
    /// 0 means no quit is pending; game_quit_soon sets it two seconds ahead.
    /// </summary>
    static float quit_time;
    static int mapid;
    /// <summary>
    /// The scene load in progress, checked by load_running.
    /// </summary>
    static AsyncOperation loading;
    static List<GameObject> pedestals = new List<GameObject>();
    /// <summary>
    /// Serializes appends, reads and rotation of the log file.
    /// </summary>
    static object loglock = new object();

    void Start()
    {
        // Fills the item table that Item.find and the drop handlers rely on.
        Item.init();
        net = GetComponent<Network>();
        ui = FindObjectOfType<Uistuff>();
        ads = FindObjectOfType<InterstitialAdsButton>();
        ads.LoadAd();
        // Saved rating and camera choice; 2000 and first person when nothing is stored.
        store_mmr = PlayerPrefs.GetInt( "mmr", 2000 );
        isfp = PlayerPrefs.GetInt( "isfp", 1 ) == 1;
        // The uid is the first 8 of the 32 hex digits of a new GUID, made afresh on each start;
        // the pid stays 0 until save_pid.
        string uid = System.Guid.NewGuid().ToString( "N" ).Substring( 0, 8 );
        NewPlayer n = new NewPlayer( useralias, "player", PlayerPrefs.GetString( "prefab", PLAYER ), 0, uid,
            Vector3.zero, false, false, 1, store_mmr, false, 0, 0, 0 );
        // Clearing first leaves me as the only entry after make_player.
        playerlist.Clear();
        me = make_player( n, false, false );
        World.Log( "World started, me uid {0}", uid );
    }

    void Update()
    {
        mode.mode_update();
        foreach( Aplayer p in playerlist )
            p.Update();
        me.me_update();
        // Refreshing my own alive each frame keeps my silence at 0 in players_show.
        me.alive = Time.time;
        // Others count us in choose_master only while our keepalives keep coming.
        if( Time.time >= nextkeep )
        {
            // A keepalive goes out every 5 seconds, numbered by keepcount.
            nextkeep = Time.time + 5;
            net.send_cmd( "sendkeep", new Keepalive( ++keepcount, me.pid, me.uid ).ToJson(), false );
        }
        treasure_update();
        if( quit_time != 0 && Time.time > quit_time )
        {
            // Reset before quitting so this runs only once.
            quit_time = 0;
            World.Log( "Quitting" );
            Application.Quit();
        }
    }

    static Aplayer make_player( NewPlayer n, bool is2, bool isrobot )
    {
        // Every player is built from the same Prefabs/Player body; n.prefab only swaps the skin
        // mesh through apply_skins.
        GameObject proto = Resources.Load( "Prefabs/" + PLAYER ) as GameObject;
        GameObject go = Instantiate( proto, n.pos, Quaternion.identity );
        // Robots made by add_robots come here with is2 true, like remote players, and isrobot
        // true.
        if( isrobot ) go.GetComponent<FirstPersonController>().isrobot = true;
        apply_skins( go, n.prefab );
        Aplayer p = new Aplayer( go, n, is2, isrobot );
        playerlist.Add( p );
        return p;
    }

    // ---- items, inventory and hits

    // The items floating in the world, found by uid and by object.
    static List<Anitem> floats = new List<Anitem>();

    public static Anitem find_float( string uid )
    {
        // First match by uid, or null; a linear scan.
        return floats.Find( a => a.uid == uid );
    }

    public static Anitem find_float( GameObject go )
    {
        return floats.Find( a => a.go == go );
    }

    /// <summary>
    /// Instantiates Prefabs/oname at pos with velocity vel; false when that uid already floats.
    /// </summary>
    public static bool Floatit( Oname oname, Vector3 pos, string uid, Vector3 vel, bool isreal, bool isthrown )
    {
        // A drop message for a uid that already floats is ignored, so each uid floats at most once
        // on this client.
        if( find_float( uid ) != null )
        {
            World.Log( "float: {0} {1} already floats", oname, uid );
            return false;
        }
        // The prefab is named after the enum value: Oname.Medkit loads Prefabs/Medkit.
        GameObject proto = Resources.Load( string.Format( "Prefabs/{0}", oname ), typeof( GameObject )) as GameObject;
        GameObject go = Instantiate( proto, pos, Quaternion.identity );
        Anitem a = new Anitem( oname, go, uid, isreal, isthrown );
        // addforce sets the velocity to vel outright.
        a.addforce( vel );
        floats.Add( a );
        return true;
    }

    // Removes the float with that uid from the list and destroys its object; null when unknown.
    static Anitem float_remove( string uid )
    {
        Anitem a = find_float( uid );
        if( a == null )
        {
            World.Log( "float: {0} is not floating", uid );
            return null;
        }
        floats.Remove( a );
        // Destroy takes effect at the end of the frame; the entry has already left floats, so
        // find_float no longer sees it.
        Destroy( a.go );
        return a;
    }

    /// <summary>
    /// Destroys every floating object and empties the list; game_restart uses it.
    /// </summary>
    public static void floats_clear()
    {
        foreach( Anitem a in floats )
            Destroy( a.go );
        floats.Clear();
    }

    /// <summary>
    /// Nothing floats from this call itself; Floatit runs in do_senddrop.
    /// </summary>
    public static void net_senddrop( NewDrop d )
    {
        send_cmd( "senddrop", d.ToJson(), true );
    }

    public static void do_senddrop( NewDrop d )
    {
        World.Log( "drop: {0} {1} by {2}", d.thing, d.uid, d.upid );
        // When the dropper is known and carries that uid, the item leaves his inventory first; an
        // unknown dropper or uid only skips that step.
        Aplayer p = playerlist.Find( x => x.pid == d.upid );
        Anitem c = p == null ? null : p.Carrying.Find( x => x.uid == d.uid );
        if( c != null )
        {
            p.Carrying.Remove( c );
            p.refresh_ui();
        }
        // A drop sent with alive true floats as thrown, the flag grenade_hit checks.
        Floatit( Item.find( d.thing ), d.pos, d.uid, d.vel, true, d.alive );
    }

    public static void do_senddropat( NewDrop d )
    {
        // Moves a known float to the sent position and rotation, or creates it when this client
        // has not seen it yet.
        Anitem a = find_float( d.uid );
        if( a == null )
            Floatit( Item.find( d.thing ), d.pos, d.uid, d.vel, true, d.alive );
        else
            a.moveto( d.pos, d.rot );
    }

    public static void do_pickup( DoPickup p )
    {
        World.Log( "pickup: {0} {1} by {2}", p.thing, p.uid, p.upid );
        // The float is removed even when the picker is unknown here; then nobody gets it on this
        // client.
        Anitem a = float_remove( p.uid );
        Aplayer who = playerlist.Find( x => x.pid == p.upid );
        if( a != null && who != null )
            who.pickup( a, p.rand );
    }

    public static void do_destroy( DoPickup p )
    {
        // Removes a float with nobody getting it.
        float_remove( p.uid );
    }

    public static void do_sendhit( Nhit h )
    {
        // Matched by uid alone, so hits on me and on robots are applied as well; h.mypid and
        // h.mymmr identify the hitter.
        Aplayer p = playerlist.Find( x => x.uid == h.uid );
        if( p == null )
        {
            World.Log( "hit: no player {0}", h.uid );
            return;
        }
        p.dohit( h.amount, h.hitdir, h.hitpnt, h.mypid, h.mymmr );
    }

    public static void do_open( DoOpen o )
    {
        // GameObject.Find only finds active objects, so the name must belong to an active object
        // here.
        GameObject go = GameObject.Find( o.name );
        if( go == null )
        {
            World.Log( "open: no object {0}", o.name );
            return;
        }
        Chest chest = go.GetComponent<Chest>();
        Door door = go.GetComponent<Door>();
        Switch sw = go.GetComponent<Switch>();
        PushButton button = go.GetComponent<PushButton>();
        // An object may carry more than one of these; each one found is set.
        if( chest ) chest.openclose( o.isopen, true );
        if( door ) door.openclose( o.isopen, true );
        if( sw ) sw.onoff( o.isopen, true );
        if( button ) button.onoff( o.isopen, true );
    }

    // The player whose object is t or one of t's parents.
    static Aplayer find_player( Transform t )
    {
        // Walks up the hierarchy one parent at a time, testing each against every player, so a
        // collider on a child object still finds its player.
        for( ; t != null; t = t.parent )
            foreach( Aplayer p in playerlist )
                if( p.go.transform == t )
                    return p;
        return null;
    }

    /// <summary>
    /// hitter swings at (or picks up) t; returns the clip to play.
    /// </summary>
    public static Clips hit( Aplayer hitter, Transform t, Vector3 dir, Vector3 hitpoint, bool ispickup, float amount )
    {
        World.Log( "hit: {0} at {1} pickup={2} amount={3}", hitter.username, t.name, ispickup, amount );
        // GetComponentInParent searches t itself first, then its parents.
        Chest chest = t.GetComponentInParent<Chest>();
        Door door = t.GetComponentInParent<Door>();
        Switch sw = t.GetComponentInParent<Switch>();
        PushButton button = t.GetComponentInParent<PushButton>();
        if( chest || door || sw || button )
        {
            bool isopen;
            string name;
            // Only one is toggled, in the order chest, door, switch, button; the bool it returns
            // is what DoOpen sends as isopen.
            if( chest )
            {
                isopen = chest.openclose( true, false );
                name = chest.name;
            }
            else if( door )
            {
                isopen = door.openclose( true, false );
                name = door.name;
            }
            else if( sw )
            {
                isopen = sw.onoff( true, false );
                name = sw.name;
            }
            else
            {
                isopen = button.onoff( true, false );
                name = button.name;
            }
            send_cmd( "sendopen", new DoOpen( name, isopen ).ToJson(), false );
            return Clips.Open;
        }

        Anitem a = find_float( t.gameObject );
        // The pickup is only requested here; removal and handing over happen in do_pickup.
        if( a != null && ispickup )
        {
            send_cmd( "sendpick", new DoPickup( a, hitter.pid ).ToJson(), true );
            return Clips.Pickup;
        }

        Aplayer him = find_player( t );
        // Skips the hitter himself, ghosts, and pickup presses.
        if( him != null && him != hitter && !him.isghost && !ispickup )
        {
            // A medkit heals: use_gas is called with the amount, which is then sent negative.
            if( hitter.activated == Oname.Medkit )
            {
                hitter.use_gas( amount );
                amount = -amount;
            }
            else if( him.blocking )
                amount -= amount * him.shieldsize();
            // A kill counts when the target is still up and this hit reaches his health: health
            // 0.3 and amount 0.3 kills, 0.29 does not; heals never count.
            bool kills = amount > 0 && him.get_health() > 0 && him.get_health() <= amount;
            // Robots send 0 as the hitter's rating, humans send store_mmr.
            send_cmd( "sendhit", new Nhit( amount, dir, hitpoint, him.uid, hitter.pid, hitter.isrobot ? 0 : store_mmr ).ToJson(), true );
            hitter.add_stats_hithim();
            if( kills )
                hitter.add_stats_killed();
            return Clips.Hit;
        }

        // A pickup press that found nothing plays no clip; a swing at nothing plays Swing.
        if( ispickup )
            return Clips.None;
        return Clips.Swing;
    }

    /// <summary>
    /// On the master only: a thrown grenade that reaches a player hurts him and goes away.
    /// </summary>
    public void grenade_hit( Transform grenade, Collider other )
    {
        Anitem a = find_float( grenade.gameObject );
        Aplayer p = find_player( other.transform );
        // A grenade not marked thrown, or one touching something other than a player, does
        // nothing.
        if( !is_master() || a == null || !a.isthrown || p == null )
            return;
        World.Log( "grenade: {0} hits {1}", a.uid, p.username );
        // Fixed damage 0.5, directed from the grenade toward the player, with no hit point.
        send_cmd( "sendhit", new Nhit( 0.5f, p.get_pos() - grenade.position, Vector3.zero, p.uid, get_pid(), store_mmr ).ToJson(), true );
        send_cmd( "senddestroy", new DoPickup( a, get_pid() ).ToJson(), true );
        p.play_cannon();
    }

    /// <summary>
    /// True on the master only, when go floats as an oname; it is then removed everywhere.
    /// </summary>
    public static bool pickup_float( GameObject go, Oname oname )
    {
        Anitem a = find_float( go );
        if( !is_master() || a == null || a.oname != oname )
            return false;
        send_cmd( "senddestroy", new DoPickup( a, get_pid() ).ToJson(), true );
        return true;
    }

    // Treasure from plain to best; gold draws from the better half.
    static Oname[] treasure = { Oname.Apple, Oname.Sword_copper, Oname.Shield_wood, Oname.Frog, Oname.Grenade,
        Oname.Jetpack, Oname.Medkit, Oname.Sword_steel, Oname.Shield_diamond, Oname.Sword_diamond };

    public static void drop_treasure( Vector3 pos, int n, bool isgold )
    {
        World.Log( "treasure: {0} at {1} gold={2}", n, pos, isgold );
        for( int k = 0; k < n; k++ )
        {
            // With 10 entries gold draws indices 5 to 9 (Jetpack to Sword_diamond) and plain draws
            // 0 to 9; the int upper bound of Random.Range is exclusive.
            Oname o = treasure[Random.Range( isgold ? treasure.Length / 2 : 0, treasure.Length )];
            // Scattered up to 2 on each side of pos and 1 above it.
            Vector3 at = pos + new Vector3( Random.Range( -2f, 2f ), 1, Random.Range( -2f, 2f ));
            // Each item gets a fresh uid and goes out as a drop message.
            net_senddrop( NewDrop.simpledrop( o.ToString(), next_uid(), at, get_pid(), Quaternion.identity, Vector3.zero ));
        }
    }

    // Treasure waiting for its time (the chest opens first).
    static List<(float time, Vector3 pos, int n, bool isgold)> treasure_que = new List<(float, Vector3, int, bool)>();

    public static void drop_treasure_soon( Vector3 pos, int n, bool isgold )
    {
        // Each entry is due 1 second after it is added, so entries stay in time order and
        // treasure_update need only test the head.
        treasure_que.Add(( Time.time + 1, pos, n, isgold ));
    }

    public static void treasure_update()
    {
        // Drains every due entry, oldest first.
        while( treasure_que.Count > 0 && treasure_que[0].time <= Time.time )
        {
            var t = treasure_que[0];
            treasure_que.RemoveAt( 0 );
            drop_treasure( t.pos, t.n, t.isgold );
        }
    }

    /// <summary>
    /// Master, before Play: one item each at 10 random places within 30 of the start point.
    /// </summary>
    public static void send_treasure()
    {
        for( int k = 0; k < 10; k++ )
            drop_treasure( start_point() + new Vector3( Random.Range( -30f, 30f ), 0, Random.Range( -30f, 30f )), 1, false );
    }

    public static Anitem find_sword( Vector3 pos, out float dist, bool medkit )
    {
        Anitem best = null;
        dist = float.MaxValue;
        foreach( Anitem a in floats )
        {
            // With medkit set only Medkit floats count, otherwise only items of type Sword.
            if( medkit ? a.oname != Oname.Medkit : Item.get_type( a.oname ) != Otype.Sword )
                continue;
            // Returns null with dist float.MaxValue when nothing matches.
            float d = ( pos - a.go.transform.position ).magnitude;
            if( d < dist )
            {
                dist = d;
                best = a;
            }
        }
        return best;
    }

    public static GameObject find_chest( Vector3 pos, out float dist )
    {
        GameObject best = null;
        dist = float.MaxValue;
        // Nearest chest that is not empty; FindObjectsOfType scans the scene on every call.
        foreach( Chest c in FindObjectsOfType<Chest>() )
        {
            float d = ( pos - c.transform.position ).magnitude;
            if( !c.get_empty() && d < dist )
            {
                dist = d;
                best = c.gameObject;
            }
        }
        return best;
    }

    /// <summary>
    /// dist stays float.MaxValue and null is returned when no player passes ok.
    /// </summary>
    static Aplayer nearest( Vector3 pos, out float dist, System.Predicate<Aplayer> ok )
    {
        Aplayer best = null;
        dist = float.MaxValue;
        foreach( Aplayer p in playerlist )
        {
            float d = ( pos - p.get_pos() ).magnitude;
            if( ok( p ) && d < dist )
            {
                dist = d;
                best = p;
            }
        }
        return best;
    }

    public static float find_nearest( Vector3 pos )
    {
        float dist;
        // Counts every player, me, ghosts and robots included.
        nearest( pos, out dist, p => true );
        return dist;
    }

    /// <summary>
    /// Nearest live player but notme; only humans, or only the injured, when asked.
    /// </summary>
    public static Aplayer find_nearest( Vector3 pos, out float dist, Aplayer notme, bool humans, bool injured )
    {
        // injured means health below 1; humans leaves out robots made here and robots announced by
        // others (wasrobot).
        return nearest( pos, out dist, p => p != notme && !p.isghost
            && !( humans && ( p.isrobot || p.wasrobot )) && !( injured && p.get_health() >= 1 ));
    }

    public static float find_distance_me( Vector3 pos )
    {
        return ( pos - get_me().get_pos() ).magnitude;
    }

    public static void apply_skins( GameObject go, string prefab )
    {
        World.Log( "skin: {0} on {1}", prefab, go.name );
        // Only the skin prefab's SkinnedMeshRenderer is used, copied onto go, and then the
        // controller is told of the new skin.
        GameObject skin = Resources.Load( string.Format( "Prefabs/{0}", prefab ), typeof( GameObject )) as GameObject;
        SkinnedMeshUpdater.UpdateMeshRenderer( go, null, skin.GetComponentInChildren<SkinnedMeshRenderer>() );
        go.GetComponent<FirstPersonController>().newskin();
    }

    // The skins a player can choose, in the order next_char steps through them.
    static string[] skins = { PLAYER, "Player_b", "Player_c" };

    public static void next_char()
    {
        Aplayer me = get_me();
        // Steps to the next skin and wraps: from Player_c, (2 + 1) % 3 = 0 gives Player; an
        // unlisted prefab gives IndexOf -1, so it also lands on Player.
        me.prefab = skins[( System.Array.IndexOf( skins, me.prefab ) + 1 ) % skins.Length];
        // Saved for the next start and sent out so others redraw us.
        PlayerPrefs.SetString( "prefab", me.prefab );
        apply_skins( me.go, me.prefab );
        send_me();
    }

    public static void activate_only( int i )
    {
        // These pass the request on to the local player.
        get_me().activate_only( i );
    }

    public static void drop_only( int i )
    {
        get_me().drop_only( i );
    }

    public static void rotate()
    {
        get_me().rotate();
    }

    public static void play_sound( Clips c )
    {
        get_me().play_sound( c );
    }

    // ---- log and messages to the player

    static string fmt( string f, object[] args )
    {
        // Without arguments the text is used as is, so braces in a plain message are not read as
        // format items.
        if( args == null || args.Length == 0 ) return f;
        return string.Format( f, args );
    }

    public static string getlogfile()
    {
        // game.log under the persistent data path.
        return Path.Combine( Application.persistentDataPath, "game.log" );
    }

    public static void Log( string f, params object[] args )
    {
        string line = fmt( f, args );
        Debug.Log( line );
        lock( loglock )
        {
            // Each line gets the game time with two decimals, e.g. "12.50 World started, me uid
            // …".
            File.AppendAllText( getlogfile(), string.Format( "{0:0.00} {1}\n", Time.time, line ) );
        }
    }

    public static void Warn( string f, params object[] args )
    {
        string line = fmt( f, args );
        World.Log( "{0}", line );
        // Shown on screen only once Uistuff has been found.
        if( ui ) ui.msg_line( line );
    }

    public static void Bigmsg( string f, params object[] args )
    {
        string line = fmt( f, args );
        World.Log( "{0}", line );
        // 3 is the display time handed to Uistuff.
        if( ui ) ui.ui_bigmsg( line, 3 );
    }

    public static void BigmsgFast( string f, params object[] args )
    {
        string line = fmt( f, args );
        World.Log( "{0}", line );
        // 0 takes Uistuff's short default, for counters that tick every second.
        if( ui ) ui.ui_bigmsg( line, 0 );
    }

    public static void Killmsg( string f, params object[] args )
    {
        // Goes to the kill feed only; it is not logged.
        if( ui ) ui.ui_killmsg( fmt( f, args ) );
    }

    /// <summary>
    /// The report goes to the server as one line; TcpServer turns the written \n back into newlines.
    /// </summary>
    public static void crash_log( string where, string message, string stack )
    {
        World.Log( "crash: {0} {1} {2}", where, message, stack );
        string text = string.Format( "{0} {1}\n{2}", where, message, stack );
        // \r is dropped and each \n becomes a backslash and an n, so a CRLF in a stack trace
        // becomes those two characters on a single line.
        if( net ) net.send_cmd( "crash", text.Replace( "\r", "" ).Replace( "\n", "\\n" ), false );
    }

    public static string log_get()
    {
        lock( loglock )
        {
            // An empty string when nothing has been logged yet.
            if( !File.Exists( getlogfile() ) ) return "";
            return File.ReadAllText( getlogfile() );
        }
    }

    public static void Log_rotate()
    {
        lock( loglock )
        {
            // Replaces any older game.log.old; the next Log starts a fresh file.
            if( File.Exists( getlogfile() ) ) File.Move( getlogfile(), getlogfile() + ".old", true );
        }
    }

    // ---- identity and network

    public static int get_pid()
    {
        return mypid;
    }

    public static void save_pid( int pid )
    {
        // Stores the server's pid on me too and announces me again so others learn it.
        World.Log( "My pid is {0}", pid );
        mypid = pid;
        me.pid = pid;
        send_me();
    }

    public static Aplayer get_me()
    {
        return me;
    }

    public static void setuseralias( string name )
    {
        useralias = name;
        // Before Start only useralias is set; Start builds me with it.
        if( me != null ) me.username = name;
    }

    public static string next_uid()
    {
        // Pid, a dot and a counter: pid 7 gives 7.1, then 7.2; uids from different clients differ
        // as long as their pids do.
        return string.Format( "{0}.{1}", get_pid(), ++uidcount );
    }

    public static int get_version()
    {
        return version;
    }

    public static void check_version( int v )
    {
        // Only a newer number warns; an older or equal one is silent.
        if( v > version ) World.Warn( "A newer version {0} is out, this is {1}", v, version );
    }

    public static void setip( string ip )
    {
        net.begin( ip );
    }

    public static void set_join_server( bool b )
    {
        can_join_server = b;
    }

    public static void set_islocal( bool b )
    {
        islocal = b;
    }

    public static bool get_islocal()
    {
        return islocal;
    }

    public static void set_open( bool b )
    {
        isopen = b;
    }

    public static bool is_open()
    {
        return isopen;
    }

    public static void net_close( string why )
    {
        net.doclose( why );
    }

    public static void send_cmd( string cmd, string obj, bool echo )
    {
        net.send_cmd( cmd, obj, echo );
    }

    public static void sendmsg( string text )
    {
        net.send_cmd( "sendmsg", text, true );
    }

    /// <summary>
    /// Leaves this game for a fresh one: Network reconnects at once and the server gives a new pid.
    /// </summary>
    public static void game_restart()
    {
        World.Log( "game_restart" );
        // Other players' objects are deleted before they leave the list; me stays.
        foreach( Aplayer p in playerlist )
            if( p != me ) p.delete();
        playerlist.RemoveAll( p => p != me );
        floats_clear();
        me.new_level();
        net.doclose( "game_restart" );
        net.lobby_reset();
        net.doreset();
    }

    public static void net_newlobby()
    {
        net.send_cmd( "newlobby", "", false );
    }

    // ---- network handlers

    /// <summary>
    /// Another player (not me) with that pid and uid, or null.
    /// </summary>
    static Aplayer find_player( int pid, string uid )
    {
        foreach( Aplayer p in playerlist )
            if( p != me && p.pid == pid && p.uid == uid ) return p;
        return null;
    }

    /// <summary>
    /// An unknown player spoke: ask everyone to resend themselves, at most every 5 seconds.
    /// </summary>
    static void ask_who()
    {
        if( Time.time < nextwho ) return;
        nextwho = Time.time + 5;
        World.Log( "Unknown player, sending sendwho" );
        net.send_cmd( "sendwho", "", false );
    }

    public static void player_move( Mymove m )
    {
        Aplayer p = find_player( m.pid, m.uid );
        // A move from an unknown sender triggers ask_who instead; setmask and keepalive work the
        // same way.
        if( p == null ) ask_who();
        else p.setmove( m );
    }

    public static void player_setmask( Mymask m )
    {
        Aplayer p = find_player( m.pid, m.uid );
        if( p == null ) ask_who();
        else p.setmask( m );
    }

    public static void do_keepalive( Keepalive k )
    {
        Aplayer p = find_player( k.pid, k.uid );
        if( p == null ) ask_who();
        else p.alive = Time.time;
    }

    public static void resend_me()
    {
        send_me();
    }

    public static void send_me()
    {
        // Sends only me; robots are announced once, by add_robots.
        NewPlayer n = new NewPlayer( me.username, "player", me.prefab, me.pid, me.uid, me.get_pos(), me.isghost,
            me.isonground, me.get_health(), store_mmr, me.isrobot, me.winrate, me.nkilled, me.get_hitrate() );
        net.send_cmd( "sendnew", n.ToJson(), false );
    }

    public static void do_sendnew( NewPlayer n )
    {
        // Our own announcement is recognised by uid and ignored.
        if( n.uid == me.uid ) return;
        Aplayer p = find_player( n.pid, n.uid );
        if( p != null )
        {
            // A known pid and uid only updates that player.
            p.apply( n );
            return;
        }
        World.Log( "New player {0} pid {1} uid {2}", n.username, n.pid, n.uid );
        // Made as a remote player and never as a robot here, whatever n says.
        p = make_player( n, true, false );
        p.apply( n );
        // The newcomer learns of us.
        send_me();
    }

    public static void do_sendleave( NewPlayer n )
    {
        Aplayer p = find_player( n.pid, n.uid );
        // Unknown leavers are ignored.
        if( p == null ) return;
        playerlist.Remove( p );
        p.delete();
    }

    public static void player_misc( Mymisc m )
    {
        // "tag" names the robber through Mode; every other thing goes to the first player with
        // that pid, me included.
        if( m.thing == "tag" )
        {
            Mode.set_rob( m.p1 );
            return;
        }
        foreach( Aplayer p in playerlist )
        {
            if( p.pid == m.pid )
            {
                p.setmisc( m );
                return;
            }
        }
    }

    public static void do_sendmmr( Addmmr a )
    {
        // Only the message for my pid changes my rating; the change is added, so 2000 with mmr -15
        // stores 1985, and it is saved.
        if( a.hispid != get_pid() ) return;
        store_mmr += a.mmr;
        PlayerPrefs.SetInt( "mmr", store_mmr );
        World.Log( "mmr now {0}", store_mmr );
    }

    public static void getvote( Vote v )
    {
        ui.getvotes( v.map1, v.map2, v.map3 );
    }

    public static void net_sendvote( int a, int b, int c )
    {
        net.send_cmd( "sendvote", new Vote( a, b, c ).ToJson(), true );
    }

    public static void gotmap( int n )
    {
        World.Log( "Got map {0}", n );
        mapid = n;
        // load_map1 loads Map{mapid + 1}, so map 0 is the scene Map1.
        Mode.gotmap();
    }

    public static void sendmap()
    {
        // The map chosen in the UI goes out with echo; resendmap repeats the stored mapid without
        // it.
        net.send_cmd( "sendmap", ui.choose_map().ToString(), true );
    }

    public static void resendmap()
    {
        net.send_cmd( "sendmap", mapid.ToString(), false );
    }

    // ---- game cycle

    public static bool is_master()
    {
        return mode.is_master();
    }

    public static void start_hg()
    {
        force_hg = true;
    }

    /// <summary>
    /// The players this client runs: me and its robots.
    /// </summary>
    static List<Aplayer> my_players()
    {
        return playerlist.Where( p => p == me || p.isrobot ).ToList();
    }

    static void load_scene( string name )
    {
        World.Log( "Loading scene {0}", name );
        // The load runs in the background; load_running tells when it is done. Only me and local
        // robots get new_level here.
        loading = SceneManager.LoadSceneAsync( name );
        foreach( Aplayer p in my_players() )
            p.new_level();
    }

    public static void load_lobby()
    {
        load_scene( "Lobby" );
    }

    public static void load_map1()
    {
        load_scene( string.Format( "Map{0}", mapid + 1 ) );
    }

    public static bool load_running()
    {
        return loading != null && !loading.isDone;
    }

    /// <summary>
    /// reset() clears isrob too: when Play starts, the robber that Countdown named stays named.
    /// </summary>
    public static void players_reset()
    {
        foreach( Aplayer p in my_players() )
        {
            // The robber flag survives the reset only while the game is live.
            bool rob = p.isrob && Mode.game_islive();
            p.reset();
            p.isrob = rob;
        }
    }

    public static void player_release()
    {
        // One unfreeze for each player run here.
        foreach( Aplayer p in my_players() )
            net.send_cmd( "sendmisc", new Mymisc( p.pid, "unfreeze", "" ).ToJson(), true );
    }

    /// <summary>
    /// The map's object "StartPoint", or the origin when the map has none.
    /// </summary>
    static Vector3 start_point()
    {
        GameObject s = GameObject.Find( "StartPoint" );
        return s ? s.transform.position : Vector3.zero;
    }

    /// <summary>
    /// Pedestal i of a circle of radius 5 around the start point, one a player.
    /// </summary>
    static Vector3 pedestal_pos( int i )
    {
        // With 4 players pedestal 1 lies at angle π/2, 5 units along +z from the start point.
        float a = i * 2 * Mathf.PI / playerlist.Count;
        return start_point() + new Vector3( Mathf.Cos( a ), 0, Mathf.Sin( a ) ) * 5;
    }

    /// <summary>
    /// On every client: one pedestal a player. Every player has the pedestal of its rank by pid, so all
    /// clients agree, and each client places its own players on theirs.
    /// </summary>
    public static void create_pedistals()
    {
        foreach( GameObject g in pedestals )
            Destroy( g );
        pedestals.Clear();
        GameObject proto = Resources.Load( "Prefabs/Pedestal" ) as GameObject;
        for( int i = 0; i < playerlist.Count; i++ )
            pedestals.Add( Instantiate( proto, pedestal_pos( i ), Quaternion.identity ) );
        // Sorting by pid gives every client the same order: pids 3, -703, 5 become -703, 3, 5, so
        // the robot takes pedestal 0.
        List<Aplayer> bypid = playerlist.OrderBy( p => p.pid ).ToList();
        foreach( Aplayer p in my_players() )
        {
            int i = bypid.IndexOf( p );
            Vector3 at = pedestal_pos( i );
            World.Log( "pedestal: {0} pid {1} on pedestal {2} at {3}", p.username, p.pid, i, at );
            // Placed one unit above the pedestal.
            p.setpos( at + Vector3.up );
        }
    }

    /// <summary>
    /// On the master: everyone, on the pedestals since create_pedistals, is frozen until player_release.
    /// </summary>
    public static void on_your_marks()
    {
        // Sent for every player in the list, robots from other clients included.
        foreach( Aplayer p in playerlist )
            net.send_cmd( "sendmisc", new Mymisc( p.pid, "freeze", "" ).ToJson(), true );
    }

    public static void create_boxes()
    {
        Vector3 at = start_point();
        // Four chests dropped within 20 on each side of the start point and 1 up.
        for( int i = 0; i < 4; i++ )
        {
            Vector3 pos = at + new Vector3( Random.Range( -20f, 20f ), 1, Random.Range( -20f, 20f ) );
            net_senddrop( NewDrop.simpledrop( Oname.Chest.ToString(), next_uid(), pos, get_pid(),
                Quaternion.identity, Vector3.zero ) );
        }
    }

    public static void reset_chests()
    {
        foreach( Chest c in FindObjectsOfType<Chest>() )
        {
            // Closes open chests and marks every chest in the scene as full again.
            if( c.isopen ) c.openclose( false, true );
            c.set_empty( false );
        }
    }

    public static void players_show()
    {
        // The last figure is seconds since the last keepalive, or for me since this frame.
        foreach( Aplayer p in playerlist )
            World.Log( "player {0} pid {1} uid {2} health {3} rob {4} robot {5} ghost {6} silent {7}", p.username,
                p.pid, p.uid, p.get_health(), p.isrob, p.isrobot, p.isghost, Time.time - p.alive );
    }

    public static void set_ghost( bool b )
    {
        // Sets the flag and the controller together, for me only.
        me.isghost = b;
        me.go.GetComponent<FirstPersonController>().set_ghost( b );
    }

    public static void set_rob( string uid )
    {
        foreach( Aplayer p in playerlist )
        {
            // Exactly the player with that uid becomes robber; an unknown uid clears the flag for
            // all. everyone_kill is told the robber's name.
            p.isrob = p.uid == uid;
            if( p.isrob ) Mode.everyone_kill( p.username );
        }
    }

    /// <summary>
    /// One who went down and got up again is a ghost, out of the game (the robber gets up at once).
    /// </summary>
    static bool is_alive( Aplayer p )
    {
        return p.get_health() > 0 && !p.isghost;
    }

    public static string choose_rob()
    {
        List<Aplayer> live = playerlist.Where( is_alive ).ToList();
        // An empty string when nobody is alive, otherwise a random live player's uid.
        if( live.Count == 0 ) return "";
        return live[Random.Range( 0, live.Count )].uid;
    }

    public static bool rob_died()
    {
        // True when any robber is down or a ghost.
        return playerlist.Any( p => p.isrob && !is_alive( p ) );
    }

    public static bool everyone_stuck()
    {
        // True when every non-robber is out; with an empty list All also gives true.
        return playerlist.All( p => p.isrob || !is_alive( p ) );
    }

    public static int nalive()
    {
        return playerlist.Count( is_alive );
    }

    public static int nreal()
    {
        // A robot seen from another client has isrobot cleared by apply, and wasrobot set.
        return playerlist.Count( p => !p.isrobot && !p.wasrobot );
    }

    /// <summary>
    /// The master fills the game up to 4 with robots. Their pids are negative, which no server gives.
    /// </summary>
    public static void add_robots()
    {
        // i starts at the current count and the bound stays 4, so with 1 player 3 robots are
        // added, and with 4 or more none.
        for( int i = playerlist.Count; i < 4; i++ )
        {
            nrobots++;
            // Pid example: with my pid 7 the third robot gets -(7 * 100 + 3) = -703. Robots start
            // 2 apart along x from the start point, by slot i.
            NewPlayer n = new NewPlayer( string.Format( "Robot{0}", nrobots ), "player", PLAYER,
                -(get_pid() * 100 + nrobots), next_uid(), start_point() + new Vector3( 2 * i, 0, 0 ),
                false, false, 1, 2000, true, 0, 0, 0 );
            make_player( n, true, true );
            net.send_cmd( "sendnew", n.ToJson(), false );
        }
    }

    public static void robot_startgame()
    {
        foreach( Aplayer p in playerlist )
            p.robot_startgame();
    }

    public static void record_winloss( bool won )
    {
        // Running totals in PlayerPrefs: after 2 wins of 3, a win gives 3 of 4 and winrate 0.75.
        int played = PlayerPrefs.GetInt( "played", 0 ) + 1;
        int wins = PlayerPrefs.GetInt( "wins", 0 ) + (won ? 1 : 0);
        PlayerPrefs.SetInt( "played", played );
        PlayerPrefs.SetInt( "wins", wins );
        me.winrate = (float)wins / played;
        World.Log( "record_winloss won={0} {1} of {2}", won, wins, played );
    }

    public static void show_stats()
    {
        string text = "";
        foreach( Aplayer p in playerlist )
        {
            // Only the players run here count their own swings; the others send their hit rate.
            float hitrate = p.isplayer2 && !p.isrobot ? p.hitrate : p.get_hitrate();
            // {2:0%} prints 0.75 as 75%.
            text += string.Format( "{0}  kills {1}  hit rate {2:0%}  win rate {3:0%}\n", p.username, p.nkilled,
                hitrate, p.winrate );
        }
        ui.show_scores( text );
    }

    public static void enable_voting( bool b )
    {
        ui.enable_voting( b );
    }

    public static void reset_voting()
    {
        ui.reset_voting();
    }

    public static void set_continue( bool b )
    {
        iscontinue = b;
    }

    public static bool get_continue()
    {
        return iscontinue;
    }

    public static void popup_continue()
    {
        ui.enable_continue( true );
    }

    public static void close_continue()
    {
        ui.enable_continue( false );
    }

    public static void show_advert()
    {
        ads.ShowAd();
    }

    public static void game_quit_soon()
    {
        // Update quits two seconds later.
        quit_time = Time.time + 2;
    }

    // ---- input and view flags

    public static void enable_look( bool b )
    {
        looking = b;
    }

    public static bool look_enabled()
    {
        return looking;
    }

    public static void enable_menu( bool b )
    {
        inmenu = b;
    }

    public static bool in_menu()
    {
        return inmenu;
    }

    public static void set_touch( bool b )
    {
        istouch = b;
    }

    public static bool is_touch()
    {
        return istouch;
    }

    public static void set_islook( bool b )
    {
        islook = b;
    }

    public static void set_autohit( bool b )
    {
        autohit = b;
    }

    public static bool auto_pickup_hit()
    {
        return autohit;
    }

    /// <summary>
    /// Touch without the look joystick: moving also turns the view.
    /// </summary>
    public static bool is_movelook()
    {
        return istouch && !islook;
    }

    public static Vector2 get_touch()
    {
        // Position of the first touch that began this frame, or (0,0) when there is none.
        for( int i = 0; i < Input.touchCount; i++ )
        {
            Touch t = Input.GetTouch( i );
            if( t.phase == TouchPhase.Began ) return t.position;
        }
        return Vector2.zero;
    }

    public static void camera_switch()
    {
        // Not saved here; Start reads isfp from PlayerPrefs.
        isfp = !isfp;
    }

    public static bool camera_isfp()
    {
        return isfp;
    }

}

// Named in this file's usings; nothing is called from it.
namespace ExtensionMethods {
}
