/*
 * Pairs a moving connection A with a target connection B. The constructor records where the block
 * now on B sits and which free connection ends A's chain. ExpandInsert pushes the block on B aside
 * by the length of A's chain, and CollapseInsert puts it back. Attach joins A to B and then joins
 * the end of A's chain to the block that was on B.
 */
using UnityEngine;

public class ConnectionPair {
	public Connection connectionA;
	public Connection connectionB;

	private Vector2 originalAttachedPosition;
	private Connection endConnectionA;
	private Vector2 insertOffset;

	public ConnectionPair(Connection connection, Connection otherConnection) {
		connectionA = connection;
		connectionB = otherConnection;
		
		if (connectionB.attachedConnection != null) {
			originalAttachedPosition = connectionB.attachedConnection.parentComponent.transform.position;
		}
		
		endConnectionA = connectionA.FindEndConnection();
		if (endConnectionA != null) {
			// With A at (0,0) and its chain's end at (0,-80), the displaced block moves 80 units
			// down.
			insertOffset = endConnectionA.transform.position - connectionA.transform.position;
		}
	}

	public Vector2 offset {
		get {
			// Worked out fresh on each call, so it drops to zero once A's block is moved by it.
			return connectionB.transform.position - connectionA.transform.position;
		}
	}

	public void ExpandInsert() {
		if (endConnectionA != null && connectionB.attachedConnection != null) {
			connectionB.attachedConnection.parentComponent.transform.position = originalAttachedPosition + insertOffset;
			// Reassigning through a Vector2 sets the local z to 0.
			connectionB.attachedConnection.parentComponent.transform.localPosition = (Vector2)connectionB.attachedConnection.parentComponent.transform.localPosition;
		}
	}

	public void CollapseInsert() {
		if (endConnectionA != null && connectionB.attachedConnection != null) {
			connectionB.attachedConnection.parentComponent.transform.position = originalAttachedPosition;
			connectionB.attachedConnection.parentComponent.transform.localPosition = (Vector2)connectionB.attachedConnection.parentComponent.transform.localPosition;
		}
	}

	public void Attach() {
		// Taken before connectionA.Attach replaces B's attachedConnection.
		Connection originalConnectionB = connectionB.attachedConnection;
		
		connectionA.Attach(connectionB);
		
		if (endConnectionA != null && originalConnectionB != null) {
			endConnectionA.Attach(originalConnectionB);
		}
	}

	public override string ToString () {
		return connectionA.parentComponent.name + "|" + connectionA.name + " : " + connectionB.parentComponent.name + "|" + connectionB.name;
	}
}
