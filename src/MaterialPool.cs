/*
 * Shares one clone per source material among any number of borrowers. Entries are keyed by the
 * source's instance ID, and borrowers are tracked by their instance IDs. Borrow builds the clone
 * on the first request and records a clone-to-source link. Return finds the entry by source or,
 * failing that, by clone, removes the borrower, drops the entry once no borrowers remain, and
 * hands back the source material.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Uber/Render/Material/MaterialPool")]
public class MaterialPool : MonoBehaviour
{

	private Dictionary<int, BorrowInfo> _library = new Dictionary<int, BorrowInfo>();
	private class BorrowInfo
	{
		public Material source;
		public Material clone;
		public HashSet<int> borrowers = new HashSet<int>();

		public BorrowInfo (Material source)
		{
			this.source = source;
			clone = new Material( source );
		}
	}
	private class BorrowInfoFactory : IFactory<BorrowInfo>
	{
		public Material source;

		public BorrowInfo New ()
		{
			return new BorrowInfo( source );
		}
	}
	/// <summary>
	/// One shared factory supplies new entries to Ensure; Borrow sets its source immediately before
	/// each call.
	/// </summary>
	private static BorrowInfoFactory _borrowInfoFactory = new BorrowInfoFactory ();

	public Material Borrow (Behaviour borrower, Material source)
	{
		_borrowInfoFactory.source = source;
		int source_id = source.GetInstanceID();
		var info = _library.Ensure( source_id, _borrowInfoFactory );
		// The clone-to-source link is written while the entry has no borrowers yet, so Return can
		// later find the source from the clone alone.
		if( info.borrowers.Count == 0 ) _cloneMap[info.clone.GetInstanceID()] = source_id;
		// Borrowers are held in a set, so the same borrower borrowing twice counts once.
		info.borrowers.Add( borrower.GetInstanceID() );
		return info.clone;
	}

	private Dictionary<int, int> _cloneMap = new Dictionary<int, int>();

	public Material Return (Behaviour borrower, Material source, Material clone)
	{
		int? key;
		if( source != null ) key = source.GetInstanceID();
		else {
			if( clone == null ) {
				Debug.LogErrorFormat( this, "{0} asked MaterialPool {1} to return a material, but did not specify either a source or clone.", borrower, name );
				return null;
			}
			int source_id;
			if( !_cloneMap.TryGetValue( clone.GetInstanceID(), out source_id ) ) {
				Debug.LogErrorFormat( this, "{0} asked MaterialPool {1} to return a material specified by clone, but it was not found.", borrower, name );
				return null;
			}
			key = source_id;
		}
		var info = _library.GetValueOrDefault (key.Value);
		if( clone != null && info != null && info.clone != clone ) {
			Debug.LogWarningFormat( this, "{0} asked MaterialPool {1} to return a mismatched clone of {2}.", borrower, name, source );
		}
		// A caller that is not a registered borrower gets a warning. With no entry at all, the
		// given source is returned unchanged; otherwise execution continues.
		if( info == null || !info.borrowers.Remove ( borrower.GetInstanceID () ) ) {
			Debug.LogWarningFormat( this, "{0} asked MaterialPool {1} to return {2} (which is from {3}), but it was not a borrower.", borrower, name, clone, source );
			if( info == null ) return source;
		}
		// When the last borrower leaves, the entry is removed, so the next Borrow of that source
		// builds a fresh clone.
		if( info.borrowers.Count == 0 ) _library.Remove( key.Value );
		return info.source;
	}

}
