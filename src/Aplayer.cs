/*
 * Holds the game-side state of one participant (local, remote or bot) and sits between network
 * messages, the inventory UI and the FirstPersonController on the same GameObject, which receives
 * most visual and movement calls. Picked-up objects live in Carrying. Merged collapses them by
 * kind into a sorted list, and its indexes are the slot numbers that the UI, activate_only and
 * drop_only use. Equipping goes through activate, which applies the change locally and broadcasts
 * a sendmisc command that setmisc replays on other clients. Remaining uses per kind sit in
 * itemused, and health changes come from dohit, network updates in apply and the timed healing in
 * do_eating.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Aplayer 
{
  /// <summary>
  /// Health added on each one-second slow-healing tick in do_eating; at 0.006 it takes nine ticks
  /// (0.054) to pass the 0.05 threshold for rebroadcasting.
  /// </summary>
  public float SLOWHEALING = 0.006f;

  /// <summary>
  /// Remaining uses per item kind, indexed by the integer value of Oname, so its length must cover
  /// every Oname value used; 1 means a fresh item and 0 means used up.
  /// </summary>
  float[] itemused=new float[14];

  /// <summary>
  /// Kind of the currently activated non-shield item, and the itemused index that set_gas, get_gas
  /// and use_gas read; None when nothing is active.
  /// </summary>
  public Oname activated = Oname.None;
  public float alive;
  public GameObject go;
  public int pid;
  public bool said_rob;
  public string uid;
  public bool blocking;
  /// <summary>
  /// One entry per picked-up object even when several share a kind; Merged groups them for display
  /// and slot indexes.
  /// </summary>
  public List<Anitem> Carrying=new List<Anitem>();
  public string prefab;

  public bool isrob; // robot or player
  public float winrate;
  public float hitrate;

  /// <summary>
  /// Network description this player was created from; later only its prefab is updated, by apply,
  /// so skin changes can be detected.
  /// </summary>
  public NewPlayer newobj;

  /// <summary>
  /// dohit floors it at 0 and do_eating caps it at 1; set_health and apply store the given value as
  /// is.
  /// </summary>
  private float health;
  public bool isplayer2;
  public bool isonground;
  public bool isghost;
  /// <summary>
  /// Set by dohit and cleared by the next apply, so one incoming update cannot raise health above a
  /// hit taken locally.
  /// </summary>
  public bool washit;
  public bool wasrobot;
  public bool isrobot;
  public string username;
  public int nswing;
  public int nhit;
  public int nkilled;
  public int nhitme;
  public int nhithim;

  /// <summary>
  /// Sword slot (a sword or a powerup) and shield slot; hitsize and shieldsize read their levels,
  /// and null means the slot is empty.
  /// </summary>
  Anitem mysword;
  Anitem myshield;
  public Anitem activated_item;


  private FirstPersonController script;
  private Carrying2d carry;
  public float lastupdate;

  /// <summary>
  /// Players who healed us, each with the time of their latest heal; friends_isfriend counts
  /// entries younger than 60 seconds.
  /// </summary>
  List<HealEntry> healedus=new List<HealEntry>();

  /// <summary>
  /// Share of swings that hit: 3 hits from 12 swings gives 0.25, and no swings gives 0 instead of
  /// dividing by zero.
  /// </summary>
  public float get_hitrate()
  {
    if (nswing == 0)
      return 0;
    return (float)nhithim / (float)nswing;
  }


  /// <summary>
  /// drop_all runs here, so carried items are sent out as drops and the active item is unactivated
  /// before the controller resets.
  /// </summary>
  public void reset()
  {
    isrob = false;
    isonground = false;
    health = 1;
    isghost = false;
    drop_all();
    if (script)
      script.reset_player();
  }

  public void add_stats_swing()
  {
    nswing++;
  }
  public void add_stats_hithim()
  {
    nhithim++;
  }
  public void add_stats_hitme()
  {
    nhitme++;
  }
  public void add_stats_killed()
  {
    nkilled++;
  }
  public void robot_startgame()
  {
    if (script)
      script.robot_startgame();
  }

  /// <summary>
  /// Groups Carrying by kind. The first item of each kind becomes a new Anitem with its object and
  /// uid, and nstack goes up once for each further item of that kind: Carrying [Apple, Sword,
  /// Apple] gives two entries, with Apple's nstack raised once. Because the entries are new
  /// objects, changing them leaves Carrying untouched.
  /// </summary>
  public List<Anitem> Merged()
  {
    var mlist=new List<Anitem>();
    foreach (Anitem item in Carrying)
    {
      bool found = false;
      foreach (Anitem mitem in mlist) // merged
      {
        if (mitem.oname == item.oname)
        {
          // merge
          found = true;
          mitem.nstack++;
          break;
        }
      }
      if (!found) // not in list
      {
        mlist.Add(new Anitem(item.oname, item.go, item.uid, false, false));
      }
    }
    // Sorting by enum value keeps the slot order stable, so an index from one call names the same
    // kind in the next call as long as Carrying is unchanged.
    mlist = mlist.OrderBy(x => (int)x.oname).ToList();
    return mlist;
  }

  public void refresh_ui()
  {
    // The carry panel is a single shared canvas, so only a controller that is not IsPlayer2 may
    // redraw it.
    if (!script.IsPlayer2) // not from the phantom player
    {
      var mlist = Merged();
      carry.refresh(mlist);
    }
  }

  /// <summary>
  /// set_gas and use_gas act on whatever is in activated, so they must run before unactivate clears
  /// it.
  /// </summary>
  public void set_gas(float f)
  {
    itemused[(int)activated] = f;
  }
  public void set_gasi(Oname oname, float f)
  {
    itemused[(int)oname] = f;
  }
  public float get_gasi(Oname oname)
  {
    return itemused[(int)oname];
  }


  /// <summary>
  /// Returns the remaining uses of the activated item. At zero or below it removes that object from
  /// Carrying and resets the kind's counter to 1 if another of the same kind is still held, then
  /// unactivates. The reset must come before unactivate because set_gas indexes by activated, which
  /// unactivate sets to None. The value returned is the one read before this cleanup.
  /// </summary>
  public float get_gas()
  {
    float f = itemused[(int)activated];
    if (f <= 0)
    {
      World.Log("Usedup item {0}", activated_item.oname);
      useup(activated_item);
      if (isholding(activated))
        set_gas(1); // there may be more
      unactivate();
    }

    return f; // amount
  }

  /// <summary>
  /// Subtracts, clamps at 0 and returns false once nothing is left: 0.3 minus 0.5 gives -0.2, which
  /// is stored as 0 and returns false. The item stays in Carrying until get_gas sees the zero.
  /// </summary>
  public bool use_gas(float f)
  {
    itemused[(int)activated] -= f;
    if (itemused[(int)activated] < 0)
      itemused[(int)activated] = 0;
    if (itemused[(int)activated] == 0)
      return false; // ran out
    return true;
  }

  /// <summary>
  /// Copies identity and prefab from the network description, then finds the FirstPersonController
  /// on go and the Carrying2d on the CanvasTarget object. Finally it registers itself with the
  /// controller and places it at n.pos.
  /// </summary>
  public Aplayer(GameObject go, NewPlayer n, bool is2, bool isrobot)
  {
    health = 1;
    this.go = go;
    newobj = n;
    pid = n.pid;
    uid = n.uid;
    isonground = false;
    isplayer2 = is2;
    this.isrobot = isrobot;
    username = n.username;
    prefab = n.prefab;
    lastupdate = Time.time;
    script = (FirstPersonController)go.GetComponent(typeof(FirstPersonController));
    if (script == null)
    {
      World.Warn("Unable to find script in aplayer object");
    }

    GameObject c = GameObject.Find("CanvasTarget");
    if (c == null)
      Debug.Log("could not find CanvasTarget");
    carry = c.GetComponent<Carrying2d>();
    if (carry == null)
      Debug.Log("could not find carrying2d script");
    script.setaplayer(this);
    script.setpos(n.pos);
  }

  public void delete()
  {
    World.Log("Destroy player {0}", username);
    MonoBehaviour.Destroy(go);
  }

  public void set_height(float h)
  {
    script.set_height(h);
  }

  public void look_back(bool x)
  {
    script.look_back(x);
  }

  public void set_health(float f)
  {
    health = f;
  }

  public float get_health()
  {
    return health;
  }

  public void rotate()
  {
  }

  /// <summary>
  /// Unactivates before the lists are cleared, so the held model is removed and other clients get
  /// the unactivate message while activated is still set; healing friendships are also forgotten.
  /// </summary>
  public void new_level()
  {
    unactivate();
    unactivate_shield();
    health = 1;
    isghost = false;
    isonground = false;
    Carrying.Clear();
    mysword = null;
    myshield = null;
    refresh_ui();
    script.new_level();
    script.set_ghost(false);
    healedus.Clear();
  }

  public Vector3 get_pos()
  {
    return script.get_pos();
  }

  public void addforce(Vector3 hit, float t)
  {
    script.addforce(hit, t);
  }

  public void play_sound(Clips x)
  {
    script.play_sound(x);
  }

  public void play_cannon()
  {
    World.Log("Player: play_canon");
    script.play_sound(Clips.Cannon);
  }

  public void fix_view() // reset
  {
    refresh_ui();
    fix_equiped();
  }

  public bool has_sword()
  {
    if (mysword == null)
      return false;
    return true;
  }
  public bool has_shield()
  {
    if (myshield == null)
      return false;
    return true;
  }

  public void fix_equiped() // oneachframe
  {

  }

  // apply changes from net update
  public void apply(NewPlayer n)
  {
    // killed marks the change from standing to on the ground within this update, so SetDead fires
    // once, at the end, after the new state is stored.
    bool killed = false;
    World.Log("aplayer:apply hitrate {0} {1}", n.username,n.hitrate);
    // A player updated from the network is no longer marked isrobot; the sender's flag is kept in
    // wasrobot instead.
    isrobot = false;
    wasrobot = n.isrobot;
    if (!isonground && n.isonground)
      killed = true;
    isghost = n.isghost;
    isonground = n.isonground;
    // With a local hit of 0.4 against an incoming 0.7, the update is rewritten to 0.4 before it is
    // stored.
    if (washit && health < n.health) // I was hit and he hasn't known yet
      n.health = health;
    washit = false;
    health = n.health;
    winrate = n.winrate;
    hitrate = n.hitrate;
    username = n.username;
    nkilled = n.nkilled;
    // Skins are reapplied only when the prefab name changes, and the new name is then stored for
    // the next comparison.
    if (newobj.prefab != n.prefab)
    {
      World.Log("Changing skin on player {0} isghost={1} h={2}", n.prefab, n.isghost, n.health);
      World.apply_skins(go, n.prefab);
    }
    newobj.prefab = n.prefab;
    lastupdate = Time.time;
    if (killed)
      script.SetDead(true);
  }

  public void setmisc(Mymisc m)
  {
    // Handles commands from other clients. Activation arrives by name only, so the remote side gets
    // an Anitem of that name without an object, which shieldsize needs when we hit him.
    if (m.thing == "freeze")
      script.setfreeze(true);
    else if (m.thing == "activate")
      activate_local(Item.find(m.p1),new Anitem(Item.find(m.p1),null,"",false,false));
    else if (m.thing == "unactivate")
      unactivate_local();
    else if (m.thing == "unfreeze")
      script.setfreeze(false);
  }


  public void pickup(Anitem item, int rand)
  {
    // The counter is set to 1 only when no item of this kind is held yet, so picking up a second
    // one does not refill a partly used first one.
    if (!isholding(item.oname))
      set_gasi(item.oname, 1); // first one gets initialized here

    item.rand = rand;
    Carrying.Add(item);
    refresh_ui();
    fix_equiped();
  }

  /// <summary>
  /// Removes the first Carrying entry with the same uid and returns at once, so the list is not
  /// iterated after it changes; an unknown uid only logs a warning.
  /// </summary>
  private void useup(Anitem a) // used up
  {
    foreach (var x in Carrying)
    {
      if (x.uid == a.uid)
      {
        Carrying.Remove(x);
        refresh_ui();
        return;
      }
    }
    World.Warn("Unable to useup {0}", a.oname);
  }

  private bool isholding(Oname oname)
  {
    foreach (var x in Carrying)
    {
      if (x.oname == oname)
        return true;
    }
    return false;
  }

  /// <summary>
  /// Applies the change locally, then tells other clients the kind name only; they rebuild an item
  /// without an object in setmisc.
  /// </summary>
  private void activate(Anitem item)
  {
    activate_local(item.oname,item);
    World.net.send_cmd("sendmisc", new Mymisc(pid, "activate",item.oname.ToString()).ToJson(), false); // string_name
  }

  /// <summary>
  /// Swords and powerups share the sword slot and replace whatever was activated. Shields use their
  /// own slot and return before activated is set, so equipping a shield leaves the current sword
  /// and its gas untouched. Any other kind, such as a medkit, only becomes activated.
  /// </summary>
  private void activate_local(Oname oname,Anitem item)
  {
    if (Item.get_type(oname) == Otype.Sword)
    {
      unactivate_local();
      mysword = item;
      script.attach_sword(oname.ToString());
    }
    else if (Item.get_type(oname) == Otype.Powerup)
    {
      unactivate_local();
      mysword = item;
      script.attach_sword(oname.ToString());
    }
    else if (Item.get_type(oname) == Otype.Shield)
    {
      unactivate_shield();
      script.attach_shield(oname.ToString());
      myshield = item;
      return;
    }
    activated = oname;
    activated_item = item;
  }

  public void unactivate()
  {
    // Returns at once when nothing is active, so no unactivate message is sent for an empty hand;
    // shields are not affected.
    if (activated == Oname.None)
      return;
    World.Log("Unactive {0}", activated);
    unactivate_local();
    World.net.send_cmd("sendmisc", new Mymisc(pid, "unactivate", "").ToJson(), false); // string_name
  }

  public void unactivate_local()
  {
    if (activated == Oname.None)
      return;
    // Only swords and powerups have a model to remove; other activated kinds just clear the state.
    if (Item.get_type(activated) == Otype.Sword)
    {
      mysword = null;
      script.remove_sword();
    }
    else if (Item.get_type(activated) == Otype.Powerup)
    {
      mysword = null;
      script.remove_sword();
    }
    activated = Oname.None;
    activated_item = null;
  }

  public void unactivate_shield()
  {
    if (myshield == null)
      return;
    myshield = null;
    script.remove_shield();
  }

  public void drop_all()
  {
    World.Log("Drop_all() {0} ", Carrying.Count);
    // Each pass sends a drop for the first item still in Carrying, placed 3.3 units ahead of the
    // Capsule child and 1 unit up, then starts over. At most 100 passes run, and afterwards
    // Carrying is cleared and unactivate is called either way.
    for (int kk = 0; kk < 100; kk++)
    {
      if (Carrying.Count == 0) break;
      foreach (Anitem item in Carrying)
      {
        string n = item.oname.ToString();
        Vector3 p = go.transform.position;
        Transform t = go.transform.Find("Capsule");
        p += t.forward * 3.3f;
        p.y += 1f;
        World.net_senddrop(NewDrop.simpledrop(n, item.uid,
          p, pid,
          Quaternion.identity, Vector3.zero)); // where did I die
        break; // restart loop
      }
    }
    Carrying.Clear();
    fix_equiped();
    unactivate();
  }

  public void activate_only(int n)
  {
    // n is a slot index into the sorted Merged list, as used by the UI buttons; an out-of-range
    // index does nothing.
    var mlist=Merged();
    if (mlist.Count > n)
    {
      Anitem item = mlist[n];
      string name = item.oname.ToString();
      activate(item);
    }
  }

  public void activate_weapons()
  {
    // Each sword and shield is activated in slot order; with several swords, the one with the
    // highest enum value ends up held, since each replaces the last.
    var mlist = Merged();
    for (int kk = 0; kk < mlist.Count; kk++)
    {
      Anitem item = mlist[kk];
      if (Item.get_type(item.oname) == Otype.Sword)
        activate(item);
      if (Item.get_type(item.oname) == Otype.Shield)
        activate(item);
    }
  }

  public void activate_medkit()
  {
    // Returns early when a medkit is already active, so it is not reactivated and broadcast again.
    if (activated_item != null && activated_item.oname == Oname.Medkit)
      return;
    var mlist = Merged();
    for (int kk = 0; kk < mlist.Count; kk++)
    {
      Anitem item = mlist[kk];
      if (item.oname == Oname.Medkit)
      {
        World.Log("Activating medkit");
        activate(item);
        return;
      }
    }
    World.Log("Could not find a medkit anymore");
  }

  public void drop_only(int n)
  {
    // Drops one object of the kind at slot n, using the uid of the first such item, 3.3 units
    // ahead of the Capsule child and 1 unit up. A single powerup with less than full uses is
    // refused. When it is the last of its kind, it is first taken out of the hand or the shield
    // slot. Carrying itself is not changed in this method.
    World.Log("Drop: aplayer:Drop {0} of {1}", n, Carrying.Count);
    var mlist = Merged();
    if (mlist.Count > n)
    {
      Anitem item = mlist[n];
      string name = item.oname.ToString();
      World.Log("Drop: Dropping object {0} nstack={1}", item.oname,item.nstack);
      Vector3 p = go.transform.position;
      Transform t = go.transform.Find("Capsule");
      p += t.forward * 3.3f;
      p.y += 1f;
      // only drop powerups if there uses left are positive
      if (item.nstack == 1 && Item.get_type(item.oname) == Otype.Powerup && get_gasi(item.oname) < 1)
      {
        World.Warn("Cannot drop used item");
        return;
      }
      if (item.nstack == 1)
      {
        if (activated == item.oname)
        {
          unactivate();
        }
        else if (myshield != null && myshield.oname == item.oname)
        {
          unactivate_shield();
        }
        else
          World.Warn("Not in hand {0}", item.oname);
      }
      else
        World.Warn("Carrying  {0}", item.nstack);
      World.net_senddrop(NewDrop.simpledrop(name, item.uid,
        p, pid,
        Quaternion.identity, Vector3.zero));
    }
    World.Log("Carrying count is now {0}", Carrying.Count);
  }

  /// <summary>
  /// Base 0.05 plus 0.08 per sword level, tripled when isrob: level 2 gives 0.21, or 0.63 for
  /// isrob; with no sword it is 0.05, or 0.15.
  /// </summary>
  public float hitsize()
  {
    float f = 0.05f;
    if (mysword!=null)
    {
      int level = Item.get_level(mysword.oname);
      f += 0.08f * level;    
    }
    if (isrob)
      f *= 3;
    return f;
  }

  /// <summary>
  /// 0.3 per shield level, or 0 without a shield; remote shields get their level from the kind name
  /// that setmisc receives.
  /// </summary>
  public float shieldsize()
  {
    if (myshield == null)
      return 0;
    return Item.get_level(myshield.oname) * 0.3f;
  }

  /// <summary>
  /// Refreshes the time of an existing entry instead of adding a duplicate for the same pid.
  /// </summary>
  public void friends_add(int hispid) // healed by him or equiv
  {
    foreach (HealEntry n in healedus)
    {
      if (n.pid == hispid)
      {
        n.when = Time.time;
        return;
      }
    }
    healedus.Add(new HealEntry(hispid,Time.time));
  }

  public bool friends_isfriend(int hispid)
  {
    // A friendship lasts 60 seconds from that pid's latest heal.
    int age = 60; // time before not friends
    foreach (HealEntry n in healedus)
      if (n.pid == hispid && Time.time - n.when < age)
        return true;
    return false;
  }

  // he hit me
  public void dohit(float f, Vector3 hitdir, Vector3 hitpoint, int hispid, int hismmr)
  {
    // A negative f heals and marks the sender as a friend, and health is floored at 0. Only this
    // client's own player, or a bot its controller drives, decides death and broadcasts its state.
    // Death fires only on the change from above 0 to exactly 0, so further hits on a downed player
    // do not kill it again.
    float health0 = health;
    health -= f;
    World.Log("hit: dohit {0} healthnow {1} hispid {2} hismmr {3} ", f, health, hispid, hismmr);
    if (health < 0)
      health = 0;
    if (f < 0) // good so friends
      friends_add(hispid);
    washit = true;
    script.dohit(f, hitdir, hitpoint);
    if (World.get_pid() == pid || script.isrobot ) // it is my player --  or it's a bot I'm controlling
    {
      if (health0 > 0 && health == 0)
      {
        isonground = true;
        script.SetDead(true); // kills player
      }
      World.send_me();
      World.Log("hit: Hit received by 'me' so I'm sending my health to others {0} {1}", pid,health);
    }
  }



  private bool carrying_apple()
  {
    foreach (Anitem item in Carrying)
    {
      if (item.oname == Oname.Apple)
        return true;
    }
    return false;
  }
  public bool carrying_thing(Oname thing)
  {
    foreach (Anitem item in Carrying)
    {
      if (item.oname == thing)
        return true;
    }
    return false;
  }

  public bool carrying_type(Otype thing)
  {
    foreach (Anitem item in Carrying)
    {
      if (Item.get_type(item.oname) == thing)
        return true;
    }
    return false;
  }


  public void use_thing(Oname thing)
  {
    // Finds the slot index of the kind in Merged and activates that slot; activate_only rebuilds
    // the same sorted list, so the index matches.
    int n = 0;
    var mlist = Merged();
    foreach (Anitem item in mlist)
    {
      if (item.oname == thing)
      {
        World.Log("Activated {0} {1}", thing, n);
        activate_only(n);
        return;
      }
      n++;
    }
  }

  /// <summary>
  /// Takes one use from the first apple in Carrying and removes it once its nstack reaches 0,
  /// returning straight after so the list is not iterated once changed.
  /// </summary>
  private void use_apple()
  {
    foreach (Anitem item in Carrying)
    {
      if (item.oname == Oname.Apple)
      {
        item.nstack--;
        if (item.nstack <= 0)
          Carrying.Remove(item);
        refresh_ui();
        return;
      }
    }
  }

  // apple or other
  public void useup_thing(Oname oname)
  {
    // nstack here belongs to the merged copy, so it only decides whether to unactivate when the
    // last use is gone; Carrying itself loses one item of that kind in the second loop, if it
    // holds one.
    var mlist = Merged();
    World.Log("Useup thing {0}", oname);
    foreach (Anitem item in mlist)
    {
      if (item.oname == oname)
      {
        item.nstack -= 1; // number of uses
        if (item.nstack <= 0)
          unactivate(); // time to delete it
        else
          break;
      }
    }
    foreach (Anitem item in Carrying)
    {
      if (item.oname == oname)
      {
        Carrying.Remove(item);
        break;
      }
    }
    refresh_ui();
  }


  /// <summary>
  /// One apple restores EAT_TOTAL (0.5) health spread over EAT_OVER (10) seconds, so 0.05 per
  /// second.
  /// </summary>
  float EAT_OVER = 10;
  float EAT_TOTAL = 0.5f;

  /// <summary>
  /// eating_time is when eating ends (0 when not eating), eating_last is the previous eating tick,
  /// lasthealth is the lowest health since the last broadcast, and healing_time is when the next
  /// slow-healing tick may run.
  /// </summary>
  float eating_time = 0;
  float eating_last = 0;
  float lasthealth = 0;
  float healing_time = 0;
  /// <summary>
  /// Slow healing runs once a second while no apple is carried, adding health only when the player
  /// is neither a ghost nor on the ground. An apple is eaten only when health is below 1. Gains
  /// from either source are broadcast with send_me once they exceed lasthealth by more than 0.05,
  /// and once more when eating ends.
  /// </summary>
  private void do_eating()
  {
    if (health < lasthealth)
      lasthealth = health;
    if (!carrying_apple() && healing_time < Time.time)
    {
      if (!isghost && !isonground)
        health += SLOWHEALING;
      healing_time = Time.time + 1;
      if (health > 1)
        health = 1;
      if (health - lasthealth > 0.05f)
      {
        World.send_me();
        lasthealth = health;
      }
    }
    if (eating_time == 0) // not eating
    {
      if (health < 1 && carrying_apple())
      {
        World.Log("Useup apple");
        use_apple();
        eating_time = Time.time + EAT_OVER;
        eating_last = Time.time;
        healing_time = 0; // reset healing beacuse we are healing by eating
      }
      return;
    }
    if (eating_time > Time.time) // still eating
    {
      World.Log("Healing event occurring, {0}", health);
      // The gain is elapsed time times the rate: 0.2 s since the last tick adds 0.2 * 0.5 / 10 =
      // 0.01.
      health += (Time.time - eating_last) * EAT_TOTAL / EAT_OVER;
      if (health > 1)
        health = 1;
      eating_last = Time.time;
      if (health - lasthealth > 0.05f)
      {
        World.send_me();
        lasthealth = health;
      }
    }
    else
    {
      World.Log("Healing finished {0}", health);
      eating_time = 0;
      World.send_me();
    }
  }
  public void me_update()
  {
    do_eating();
  }

  // called when send from ui
  public void backtolife()
  {
    // Clears the down state and pushes the current health to the controller.
    isonground = false;
    script.SetHealth(health);
  }

  public void Update()
  {
    // Pushes the current health and name to the controller on each call.
    script.SetHealth(health);
    script.SetPlayerName(username);
  }

  public void setpos(Vector3 at)
  {
    script.setposslow(at);
  }

  public void setmove(Mymove m)
  {
    script.setmove(m);
  }

  public void setmask(Mymask m)
  {
    script.setmask(m);
  }

  public void setinput(Myinput m)
  {
    script.setinput(m);
  }

}

/// <summary>
/// pid of a player who healed us and the time of their latest heal, read by friends_isfriend.
/// </summary>
class HealEntry
{
  public int pid;
  public float when;
  public HealEntry(int pid,float when)
  {
    this.pid = pid;
    this.when = when;
  }
}
