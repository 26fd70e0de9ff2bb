using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

/// <summary>
/// One connector of a block; type, gender, role and branch decide what it can join.
/// </summary>
public class Connection : MonoBehaviour {
	public ConnectionType type;
	public ConnectionGender gender;
	public ConnectionRole role;
	public ConnectionBranch branch;
	public CodeComponent parentComponent;

	public Connection attachedConnection;
	
	protected Transform blockTransform;
	protected tk2dBaseSprite blockSprite;
	protected Color originalBlockColor;
	
	protected Transform prongTransform;
	protected tk2dBaseSprite prongSprite;
	protected Color originalProngColor;
	
	protected Transform prongsTransform;
	protected tk2dBaseSprite prongsSprite;
	protected Color originalProngsColor;
	
	protected Transform logicMaleTransform;
	protected tk2dBaseSprite logicMaleSprite;
	protected Color originalLogicMaleColor;
	
	protected Transform logicFemaleTransform;
	protected tk2dBaseSprite logicFemaleSprite;
	protected Color originalLogicFemaleColor;
	
	protected bool _selected = false;


	void Awake() {
		// fetch common transforms and sprites
		blockTransform = transform.Find("Block");
		if (blockTransform) {
			prongsTransform = blockTransform.Find("Prongs");
		} else {
			prongsTransform = transform.Find("Prongs");
		}

		prongTransform = transform.Find("Prong");
		logicMaleTransform = transform.Find("LogicMale");
		logicFemaleTransform = transform.Find("LogicFemale");

		if (blockTransform) { blockSprite = blockTransform.GetComponent<tk2dBaseSprite>(); }
		if (prongsTransform) { prongsSprite = prongsTransform.GetComponent<tk2dBaseSprite>(); }
		if (prongTransform) { prongSprite = prongTransform.GetComponent<tk2dBaseSprite>(); }
		if (logicMaleTransform) { logicMaleSprite = logicMaleTransform.GetComponent<tk2dBaseSprite>(); }
		if (logicFemaleTransform) { logicFemaleSprite = logicFemaleTransform.GetComponent<tk2dBaseSprite>(); }
		
		if (blockSprite) { originalBlockColor = blockSprite.color; }
		if (prongsSprite) { originalProngsColor = prongsSprite.color; }
		if (prongSprite) { originalProngColor = prongSprite.color; }
		if (logicMaleSprite) { originalLogicMaleColor = logicMaleSprite.color; }
		if (logicFemaleSprite) { originalLogicFemaleColor = logicFemaleSprite.color; }
	}

	public void Setup() {
		// Expects the hierarchy block → holder → connector.
		parentComponent = transform.parent.parent.GetComponent<CodeComponent>();
	}

	/// <summary>
	/// Links both ends, then re-parents the child-role side's block under the parent-role connector
	/// so it moves with it.
	/// </summary>
	public void Attach(Connection otherConnection) {
		attachedConnection = otherConnection;
		otherConnection.attachedConnection = this;
		
		// attach the component that is leading
		if (role == ConnectionRole.Parent) {
			otherConnection.parentComponent.transform.parent = transform;
			
			// place the attached componenet relative to the connection
			otherConnection.parentComponent.transform.localPosition = -(Vector2)otherConnection.parentComponent.transform.InverseTransformPoint(otherConnection.transform.position);
			otherConnection.parentComponent.transform.localScale = Vector3.one;

			// Stops any running tween that would drag the block away from its new place.
			HOTween.Kill(otherConnection.parentComponent.transform);
		} else {
			parentComponent.transform.parent = otherConnection.transform;
			
			// place the attached componenet relative to the connection
			parentComponent.transform.localPosition = -(Vector2)parentComponent.transform.InverseTransformPoint(transform.position);
			parentComponent.transform.localScale = Vector3.one;
			
			HOTween.Kill(parentComponent.transform);
		}
	}

	public void Detach() {
		if (attachedConnection != null) {
			attachedConnection.attachedConnection = null;
			attachedConnection = null;
		}
	}

	public void Highlight() {
		_selected = true;

		if (blockSprite) { blockSprite.color = CodeComponent.GreyDark; }
		if (prongsSprite) { prongsSprite.color = CodeComponent.GreyMedium; }
		if (prongSprite) { prongSprite.color = CodeComponent.GreyMedium; }
		if (logicMaleSprite) { logicMaleSprite.color = CodeComponent.GreyMedium; }
		if (logicFemaleSprite) { logicFemaleSprite.color = CodeComponent.GreyMedium; }
	}

	public void UnHighlight() {
		_selected = false;
		
		if (blockSprite) { blockSprite.color = originalBlockColor; }
		if (prongsSprite) { prongsSprite.color = originalProngsColor; }
		if (prongSprite) { prongSprite.color = originalProngColor; }
		if (logicMaleSprite) { logicMaleSprite.color = originalLogicMaleColor; }
		if (logicFemaleSprite) { logicFemaleSprite.color = originalLogicFemaleColor; }
	}

	public bool IsConnectionPossible(Connection otherConnection) {
		// return false if no connection
		if (otherConnection == null) {
			return false;
		}

		// return false is it is the the same object (allow for loops though)
		if (otherConnection.parentComponent == parentComponent) {
			return false;
		}

		// return false if connection types do not equal
		if (otherConnection.type != type) {
			return false;
		}

		// return false if both are male or both female
		if (otherConnection.gender == gender) {
			return false;
		}

		// return false if both are input or both are output
		if (otherConnection.role == role) {
			return false;
		}

		// The other connector is in use, so joining means splicing between two blocks; that is
		// only allowed when the dragged chain's free end can take over the existing link.
		if (otherConnection.attachedConnection != null) {
			// return false if other connection is root connection and another component is attached
			if (role == ConnectionRole.Parent) { return false; }

			// or find the end connection an use that to determine if it is also the same gender
			// this handles splicing into main reporter, say squeezing a reporter into a main move forwards
			Connection endConnection = FindEndConnection();
			// something is hosed if no end is found
			if (endConnection == null) { return false; }

			if (endConnection.gender == gender) { return false; }
		}
		
		return true;
	}

	/// <summary>
	/// Follows the chain of blocks from the opposite connector of this block to the last free
	/// connector; null if any block in the chain lacks one.
	/// </summary>
	public Connection FindEndConnection() {
		Connection oppositeConnection = FindOppositeConnection();

		if (oppositeConnection != null) {
			if (oppositeConnection.attachedConnection != null) {
				return oppositeConnection.attachedConnection.FindEndConnection();
			} else {
				return oppositeConnection;
			}
		}

		return null;
	}

	private Connection FindOppositeConnection() {
		foreach (Connection connection in parentComponent.connections) {
			if (connection.type == type && connection.branch == branch && connection.role != role) {
				return connection;
			}
		}
		return null;
	}
}
