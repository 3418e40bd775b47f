using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Behaviour=UnityEngine.Behaviour;
using Component=UnityEngine.Component;
using GameObject=UnityEngine.GameObject;
using Object=UnityEngine.Object;
using Transform=UnityEngine.Transform;

/// <summary>
/// Efficient functions for walking game object hierarchies.
/// Enumerators are structs to avoid extra memory allocation.
/// As a side-effect this yields special behavior if the hierarchy is modified
/// during enumeration, which is not supported!
/// </summary>
public static partial class Walk
{
  /// <summary>
  /// Enumerates all types in all scenes.
  /// </summary>
  public static IEnumerable<T> FindAllInScene<T>(Scene? scene = null, bool includeInactive = true) where T : Component
  {
    // Without a scene, every loaded instance of T is returned, including prefabs and assets that
    // are not in any scene, since Resources.FindObjectsOfTypeAll does not filter by scene.
    if(!scene.HasValue)
    {
      T[] all = Resources.FindObjectsOfTypeAll<T>();
      for(int i = 0; i < all.Length; ++i)
      {
        T c = all[i];
        // This check never skips anything here because this branch only runs when scene has no
        // value.
        if(scene.HasValue && c.gameObject.scene != scene.Value) continue;
        if(!includeInactive && !c.gameObject.activeInHierarchy) continue;
        yield return c;
      }
      yield break;
    }
    
    GameObject[] roots = scene.Value.GetRootGameObjects();
    for(int rootIndex = 0; rootIndex < roots.Length; ++rootIndex)
    {
    GameObject go = roots[rootIndex];
    T[] comps = go.GetComponentsInChildren<T>(includeInactive);
    for(int i = 0; i < comps.Length; ++i)
    {
      yield return comps[i];
    }
    }
  }
  /// <summary>
  /// Walks the direct children of the given GameObject and yields their components
  /// of the requested type.
  /// </summary>
  public static SingleChildShallowEnumerable<T> SingleChildShallow<T>(GameObject go)
  {
    // A destroyed or null object gives a null root, and the enumerator then yields nothing.
    return SingleChildShallowEnumerable<T>.New(go ? go.transform : null);
  }
  /// <summary>
  /// Walks all child objects of the given GameObject and yields those
  /// directly below it.
  /// </summary>
  public static ChildEnumerable Children(this GameObject go)
  {
    return ChildEnumerable.New(go);
  }
  /// <summary>
  /// Gets the parent game object of the given object, or null if there is no parent.
  /// </summary>
  public static GameObject Parent(this GameObject go)
  {
    if(!go) return null;
    Transform p = go.transform.parent;
    if(!p) return null;
    return p.gameObject;
  }
  /// <summary>
  /// Gets the parent game object's component of the given type.
  /// </summary>
  public static T Parent<T>(this GameObject go) where T : Component
  {
    if(!go) return default(T);
    Transform p = go.transform.parent;
    if(!p) return default(T);
    return p.GetComponent<T>();
  }
  /// <summary>
  /// Yields all transforms from the given game object up to the transform
  /// root.
  /// </summary>
  public static LineageEnumerable Lineage(GameObject go)
  {
    return LineageEnumerable.New(go);
  }
  /// <summary>
  /// Yields all of the T instances above the given game object, starting at its parent.
  /// This is an indirect decendant-query.
  /// </summary>
  public static LineageEnumerable<T> Lineage<T>(GameObject go) where T : Component
  {
    return LineageEnumerable<T>.New(go);
  }
  /// <summary>
  /// Walks the full tree from the given root downward until the visitor decides
  /// a branch is out of complete, or it runs out of things to visit.
  /// </summary>
  public static void Tree<TVisitor>(GameObject root, TVisitor visitor, TreeWalkState state = null) where TVisitor : ITreeVisitor
  {
    if(!root) return;
    var stack = state?.steps ?? new Stack<TreeWalkState.Step>();
    if(0 == stack.Count)
    { // Empty stack, begin at the root.
      // The root itself is never passed to the visitor; only its descendants are.
      stack.Push(new TreeWalkState.Step { child = 0, node = root.transform });
    }
    while(0 < stack.Count)
    {
      TreeWalkState.Step step = stack.Pop();
      // The step's child index advances in place, so a step pushed back onto the stack resumes at
      // the next sibling rather than revisiting one.
      while(step.child < step.node.childCount)
      { // Visit and recurse to skip the pop of this node later on.
        Transform child = step.node.GetChild(step.child++);
        // Returning false from Visit prunes that child's subtree, while its siblings are still
        // visited.
        if(visitor.Visit(child.gameObject) && 0 < child.childCount)
        {
          // The parent is pushed back only while it has unvisited children, so a finished node
          // never lands on the stack again.
          if(step.child < step.node.childCount) stack.Push(step);
          // Descending replaces the current step instead of pushing the child, so the stack holds
          // only ancestors that still have siblings left.
          step = new TreeWalkState.Step { child = 0, node = child };
        }
      }
    }
  }
  /// <summary>
  /// Exposes the tree walk enumeration as a function.
  /// </summary>
  public static void Tree(GameObject root, Func<GameObject, bool> visitor, TreeWalkState state = null)
  {
    Tree(root, new FuncTreeVisitor { visitor = visitor }, state);
  }
  
  /// <summary>
  /// This buffer is shared and static, so GetRoot must not run on several threads at once or
  /// re-enter itself.
  /// </summary>
  static List<GameObject> _rootGameObjectBuffer = new List<GameObject>();

  /// <summary>
  /// Gets the top-most parent game object of the current scene that has a component of type T.
  /// </summary>
  public static T GetRoot<T>() where T : Behaviour
  {
    int sc = SceneManager.sceneCount;
    for(int i = 0; i < sc; ++i)
    {
      Scene scene = SceneManager.GetSceneAt(i);
      // Scenes are tried in SceneManager order, so the first loaded scene with a match wins.
      T r = GetRoot<T>(scene);
      if(r) return r;
    }
    return null;
  }
  /// <summary>
  /// Gets the top-most parent game object of the current scene that has a component of type T.
  /// </summary>
  public static T GetRoot<T>(Scene scene) where T : Behaviour
  {
    if(!scene.isLoaded || !scene.IsValid()) return null;
    // The capacity is grown ahead of time so that GetRootGameObjects fills the list without
    // reallocating.
    _rootGameObjectBuffer.Capacity = Mathf.Max(_rootGameObjectBuffer.Capacity, scene.rootCount);
    scene.GetRootGameObjects(_rootGameObjectBuffer);
    foreach(GameObject go in _rootGameObjectBuffer)
    {
      T r = go.GetComponent<T>();
      if(r) return r;
    }
    return null;
  }
  public struct SingleChildShallowEnumerator<T> : IEnumerator<T>, IEnumerator, IDisposable
  {
	  int child;
	  Transform root;
    T component;
    
	  public T Current { get { return component; } }
    object IEnumerator.Current { get { return Current; } }

	  public void Dispose()
	  {
		  Reset();
		  root = null;
	  }
	  public bool MoveNext()
	  {
      // The child index begins at -1, so the pre-increment makes the first check look at child 0.
      while(root && ++child < root.childCount)
      {
		    component = root.GetChild(child).GetComponent<T>();
        // Children lacking the component are skipped, so a call can pass over many children before
        // it returns true. Unity's null check also skips the editor's stand-in for a missing one.
        if(component as UnityEngine.Object)
        {
          return true;
        }
      }
      return false;
	  }
	  public void Reset()
	  {
		  // Reset keeps the root, so the walk over the children can start again.
		  child = -1;
      component = default(T);
	  }

	  public static SingleChildShallowEnumerator<T> New(Transform root)
	  {
		  return new SingleChildShallowEnumerator<T> {
        child = -1,
        root = root,
      };
    }
  }
  public struct SingleChildShallowEnumerable<T> : IEnumerable<T>
  {
	  Transform root;

	  public SingleChildShallowEnumerator<T> GetEnumerator()
	  {
		  return SingleChildShallowEnumerator<T>.New(root);
    }
    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
      return SingleChildShallowEnumerator<T>.New(root);
    }
	  IEnumerator IEnumerable.GetEnumerator()
	  {
		  return GetEnumerator();
	  }
	  public static SingleChildShallowEnumerable<T> New(Transform root)
	  {
      return new SingleChildShallowEnumerable<T> {
        root = root,
      };
    }
  }
  public struct ChildEnumerator : IEnumerator<GameObject>, IEnumerator, IDisposable
  {
	  int child;
	  Transform root;
    GameObject current;
	  public GameObject Current { get { return current; } }
    object IEnumerator.Current { get { return current; } }
	  public void Dispose()
	  {
		  Reset();
		  root = null;
	  }
	  public bool MoveNext()
	  {
		  if(!root) return false;
		  if(++child >= root.childCount) return false;
		  current = root.GetChild(child).gameObject;
		  return true;
	  }
	  public void Reset()
	  {
		  child = -1;
      current = null;
	  }

	  public static ChildEnumerator New(GameObject go)
	  {
		  return new ChildEnumerator {
        child = -1,
        root = go ? go.transform : null,
      };
    }
  }
  public struct ChildEnumerable : IEnumerable<GameObject>
  {
	  GameObject go;

	  public ChildEnumerator GetEnumerator()
	  {
		  return ChildEnumerator.New(go);
    }
    IEnumerator<GameObject> IEnumerable<GameObject>.GetEnumerator()
    {
      return ChildEnumerator.New(go);
    }
	  IEnumerator IEnumerable.GetEnumerator()
	  {
		  return ChildEnumerator.New(go);
	  }
	  public static ChildEnumerable New(GameObject go)
	  {
      return new ChildEnumerable { go = go };
    }
  }
  public struct LineageEnumerator : IEnumerator<GameObject>, IEnumerator, IDisposable
  {
    Transform current;
	  /// <summary>
	  /// Current uses the current transform, so reading it after MoveNext has returned false gives
	  /// a null transform.
	  /// </summary>
	  public GameObject Current { get { return current.gameObject; } }
    object IEnumerator.Current { get { return current.gameObject; } }
	  public void Dispose()
	  {
		  Reset();
		  current = null;
	  }
	  public bool MoveNext()
	  {
      if(!current) return false;
      // The first MoveNext steps straight to the parent, so the starting object itself is never
      // yielded.
      current = current.transform.parent;
		  return (bool) current;
	  }
	  public void Reset()
	  {
      current = null;
	  }
    public static LineageEnumerator New(GameObject go)
    {
      return new LineageEnumerator {
        current = go ? go.transform : null,
      };
    }
  }
  public struct LineageEnumerable : IEnumerable<GameObject>
  {
	  GameObject go;

	  public LineageEnumerator GetEnumerator()
	  {
		  return LineageEnumerator.New(go);
    }
    IEnumerator<GameObject> IEnumerable<GameObject>.GetEnumerator()
    {
      return LineageEnumerator.New(go);
    }
	  IEnumerator IEnumerable.GetEnumerator()
	  {
		  return LineageEnumerator.New(go);
	  }
	  public static LineageEnumerable New(GameObject go)
	  {
      return new LineageEnumerable { go = go };
    }
  }
  public partial struct LineageEnumerator<T> : IEnumerator<T>, IEnumerator, IDisposable where T : Component
  {
    Transform root;
    T current;
	  public T Current { get { return current; } }
    object IEnumerator.Current { get { return current; } }
	  public void Dispose()
	  {
		  Reset();
		  root = null;
	  }
	  public void Reset()
	  {
      root = null;
	  }
	  public bool MoveNext()
	  {
      while(root)
      {
        root = root.parent;
        current = root ? root.GetComponent<T>() : default(T);
        if(current) return true;
      }
      return false;
	  }
    public static LineageEnumerator<T> New(GameObject go)
    {
      return new LineageEnumerator<T> {
        root = go ? go.transform : null,
        current = default(T),
      };
    }
  }
  public struct LineageEnumerable<T> : IEnumerable<T> where T : Component
  {
	  GameObject go;

	  public LineageEnumerator<T> GetEnumerator()
	  {
		  return LineageEnumerator<T>.New(go);
    }
    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
      return LineageEnumerator<T>.New(go);
    }
	  IEnumerator IEnumerable.GetEnumerator()
	  {
		  return LineageEnumerator<T>.New(go);
	  }
	  public static LineageEnumerable<T> New(GameObject go)
	  {
      return new LineageEnumerable<T> { go = go };
    }
    public T FirstOrDefault()
    {
      LineageEnumerator<T> e = GetEnumerator();
      // Only one MoveNext is made, so this yields at most the first match.
      if(e.MoveNext()) return e.Current;
      return default(T);
    }
  }

  /// <summary>
  /// State for a tree walk's stack data. Creating this can reduce continual
  /// allocation of the walk buffer when iterating over multiple trees.
  /// </summary>
  public class TreeWalkState
  {
    public Stack<Step> steps;
    public struct Step
    {
      public int child;
      public Transform node;
    }
  }
  public interface ITreeVisitor
  {
    bool Visit(GameObject node);
  }
  public struct  FuncTreeVisitor : Walk.ITreeVisitor
  {
    public Func<GameObject, bool> visitor;
    bool Walk.ITreeVisitor.Visit(GameObject node) { return visitor(node); }
  }
}
