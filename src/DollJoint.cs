using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(HingeJoint2D))]
public class DollJoint : MonoBehaviour {

    private HingeJoint2D hingeJoint2D;
    private Rigidbody2D myRigidbody2D;

    [SerializeField]
    private bool affectAttached = true;
    [SerializeField]
    private float maxStrechTreshold = 0.1f;
    [SerializeField]
    private float affectOnAttached = 0.1f;

    private void Awake()
    {
        myRigidbody2D = GetComponent<Rigidbody2D>();
        hingeJoint2D = GetComponent<HingeJoint2D>();
    }

    private void FixedUpdate()
    {
        // The hinge must have a connected body, because this step reads it directly.
        Rigidbody2D connectedRbody = hingeJoint2D.connectedBody;

        // Найдем позиции anchor-точек относительно глобальных координат
        Vector3 anchorPosition = transform.TransformPoint(hingeJoint2D.anchor);
        Vector3 connectedAnchorPosition = connectedRbody.transform.TransformPoint(hingeJoint2D.connectedAnchor);

        // anchor-точки в локальных координатах
        Vector3 anchorPositionLocal = anchorPosition - transform.position;
        Vector3 connectedAnchorPositionLocal = connectedAnchorPosition - connectedRbody.transform.position;

        // На что влияет инерция. Например, если этот объект болтается на другом, нужно перераспределить инерцию.
        float thisRigidBodyVelocity = myRigidbody2D.velocity.magnitude; // модуль скорости
        float connRigidBodyVelocity = connectedRbody.velocity.magnitude;
        // Velocities are blended only when both bodies move faster than 0.05 units per second.
        bool doImpulseTransfer = (thisRigidBodyVelocity > .05f) && (connRigidBodyVelocity > .05f); // только если оба объекта в движении

        // If the anchors are further apart than maxStrechTreshold, this body snaps onto the
        // connected anchor instead of easing toward it.
        bool doTeleport = Vector2.Distance(
            anchorPosition,
            connectedAnchorPosition) > maxStrechTreshold;

        // Найдем позицию, к которой нужно сместиться. Будет интерполяцией между anchor-точкой и connectedAnchor-точкой.
        float lerp = 1f;

        // With lerp at 1 the target is exactly the connected anchor. The weight below is computed
        // before the impulse branch changes lerp, so it is 0 when affectAttached is set and
        // affectOnAttached otherwise.
        Vector3 desiredPosition = Vector3.Lerp(anchorPosition, connectedAnchorPosition, lerp);

        // Объекты имеют свои веса. Если для какого-то из объекта выключена inertia affecting, то тот объект будет плыть
        // за другим.
        float weight = affectAttached ? (1 - lerp) * 0.5f : affectOnAttached;

        if (doImpulseTransfer)
        {
            // The speed ratio is folded into [0, 1]. Equal speeds give 1. A connected speed of 2
            // against 1 gives a ratio of 2, which becomes 1 - 1/2 = 0.5.
            lerp = thisRigidBodyVelocity == 0 ? 1f : connRigidBodyVelocity / thisRigidBodyVelocity;
            if(lerp > 1) lerp = 1f - 1f / lerp;

            // The target is half the relative velocity. This body moves toward it by lerp * 0.5,
            // and the connected body moves by weight.
            Vector2 compoundVelocity = connectedRbody.velocity - myRigidbody2D.velocity;
            Vector2 targetVelocity = compoundVelocity/2f;

            myRigidbody2D.velocity = Vector2.Lerp(myRigidbody2D.velocity, targetVelocity, lerp * 0.5f);
            connectedRbody.velocity = Vector2.Lerp(connectedRbody.velocity, targetVelocity, weight);
        }

        // Установим новую позицию для этой точки
        transform.position = doTeleport ? desiredPosition - anchorPositionLocal : Vector3.Lerp(transform.position, desiredPosition - anchorPositionLocal, lerp * 0.5f);

        // Привязанную точку смещаем только если эта точка не была телепортирована
        if (doTeleport == false)
        {
            connectedRbody.transform.position = Vector3.Lerp(connectedRbody.transform.position, desiredPosition - connectedAnchorPositionLocal, weight);
        }
    }

    /// <summary>
    /// Marks this body's hinge anchor in world space.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Vector3 anchor = transform.TransformPoint(hingeJoint2D.anchor);
        Gizmos.DrawSphere(anchor, 0.01f);
    }
}
