/*
 * Removes or breaks crystals from a CrystalGenerator_Native around a world point and turns the
 * result into physics fragments. _DestroyCrystal checks the optional whitelist and then acts by
 * DestructionMode. It either deletes crystals outright, builds one fragment from all deleted
 * crystals, or lets the generator cut the region into several pieces. Each fragment gets its mesh,
 * a collider chosen by ColliderSetting and a Rigidbody in generateRigidbody, then every
 * MeshPieceAttachment on this object. Update offers a left-click test path using Debug_radius.
 */
using System.Collections.Generic;
using Sollevik.Core.Math;
using UnityEngine;
using Sollevik.Core.LMS;
using System;

namespace Sollevik.CrystalGenerator.Native
{
    public class CrystalDestroyer_Native : MonoBehaviour
    {
        /// <summary>
        /// Only consulted when UseWhitelist is set; then generators not listed are left untouched
        /// and an empty list is returned.
        /// </summary>
        public List<CrystalGenerator_Native> WhiteList = new List<CrystalGenerator_Native> ();

        public bool Debug_Mouse = true;
        /// <summary>
        /// Radius used both by the selection gizmo and by mouse-triggered destruction.
        /// </summary>
        public float Debug_radius = 0.5f;

        public CrystalDestructionMode DestructionMode;
        public FragmentColliderSetting ColliderSetting;
        public bool ColliderAreTrigger;
        public bool UseWhitelist;





        void OnDrawGizmosSelected ()
        {
            Gizmos.DrawWireSphere (transform.position, Debug_radius);
        }


        private void Update ()
        {
            if (Debug_Mouse && Input.GetMouseButtonDown (0))
            {
                if (Physics.Raycast (Camera.main.ScreenPointToRay (Input.mousePosition),out RaycastHit hit))
                {
                    // Searching parents lets a hit on any child collider of a generator still find
                    // it.
                    var foundgen = hit.transform.GetComponentInParent<CrystalGenerator_Native> ();
                    if (foundgen)
                    {
                        List<NativeMeshPiece> pieces = _DestroyCrystal(foundgen,hit.point,Debug_radius);

                        for (int i = 0; i < pieces.Count; i++)
                        {
                            // Gives each fragment a random direction and a speed between 0.01 and
                            // 100; in Remove mode the list is empty, so no Rigidbody is needed.
                            pieces[i].GetComponent<Rigidbody> ().velocity = UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range (0.01f, 100.0f);
                        }

                    }
               
                }
            }
        }

        public List<NativeMeshPiece> _DestroyCrystal (CrystalGenerator_Native generator,Vector3 worldposition, float radius)
        {
            List<NativeMeshPiece> pieces = new List<NativeMeshPiece>();
            if (UseWhitelist == false || WhiteList.Contains(generator))
            {
                switch (DestructionMode)
                {
                    case CrystalDestructionMode.Remove:
                        generator.DestroyCrystalAtPos(worldposition, radius);
                        break;
                    case CrystalDestructionMode.ShatterIndividuals:

                        var removedCrystals = generator.DestroyCrystalAtPos(worldposition, radius);

                        // Nothing inside the radius: return early, skipping fragment creation and
                        // attachments.
                        if (removedCrystals.Count == 0) { return new List<NativeMeshPiece>(); }

                        // All removed crystals are merged into one mesh, so this mode yields a
                        // single fragment.
                        Mesh mesh = generator.BuildCrystalMesh(removedCrystals);

                        // The fragment's mesh is in the generator's local space, so the piece is made
                        // under the generator and then moved under this destroyer, keeping its world place.
                        NativeMeshPiece piece = generator.nativeMeshCombiner.CreateMeshPiece("__Fragment", generator.transform);
                        piece.transform.SetParent(transform);

                        if (piece)
                        {
                            generateRigidbody(piece, mesh, generator);
                            pieces.Add(piece);
                        }

                        break;
                    case CrystalDestructionMode.ShatterRegion:
                        // The generator creates the pieces under this transform; each already
                        // carries its own mesh, which is reassigned here and given physics.
                        var newpieces = generator.ShatterCrystals(worldposition, this.transform, radius);
                        for (int i = 0; i < newpieces.Count; i++)
                        {
                            generateRigidbody(newpieces[i], newpieces[i].meshfilter.sharedMesh, generator);
                        }

                        pieces = newpieces;
                        break;
                }

                //Apply all Attachments
                MeshPieceAttachment[] attachments = GetComponents<MeshPieceAttachment>();
                // Attachments on this destroyer run on every piece in component order; clearing
                // hideFlags makes the fragments show in the Hierarchy as normal objects.
                for (int j = 0; j < pieces.Count; j++)
                {
                    for (int i = 0; i < attachments.Length; i++)
                    {
                        attachments[i].Effect(pieces[j].gameObject);
                    }

                    pieces[j].gameObject.hideFlags = HideFlags.None;
                }
            }

            return pieces;
        }

        
        /// <summary>
        /// The mesh collider is switched off first and only re-enabled for the Convex setting, so
        /// Sphere, Box and NoCollider leave it inactive. The Rigidbody is added last, after any
        /// collider.
        /// </summary>
        void generateRigidbody(NativeMeshPiece piece, Mesh mesh, CrystalGenerator_Native hitgenerator)
        {
            piece.meshfilter.sharedMesh = mesh;
            piece.meshcollider.enabled = false;
            switch (ColliderSetting)
            {
                case FragmentColliderSetting.Sphere:
                    SphereCollider newcollider = piece.gameObject.AddComponent<SphereCollider>();
                    newcollider.center = mesh.bounds.center;
                    // Half the bounds diagonal gives a sphere enclosing the whole box, e.g.
                    // extents (1,2,2) give radius 3.
                    newcollider.radius = mesh.bounds.extents.magnitude;
                    newcollider.isTrigger = ColliderAreTrigger;
                    break;

                case FragmentColliderSetting.Box:
                    BoxCollider newcolliderbox = piece.gameObject.AddComponent<BoxCollider>();
                    newcolliderbox.center = mesh.bounds.center;
                    newcolliderbox.size = mesh.bounds.size;
                    newcolliderbox.isTrigger = ColliderAreTrigger;
                    break;

                case FragmentColliderSetting.Convex:
                    // Convex is required for a mesh collider on a non-kinematic Rigidbody and for
                    // a mesh trigger.
                    piece.meshcollider.convex = true;
                    piece.meshcollider.isTrigger = ColliderAreTrigger;
                    piece.meshcollider.sharedMesh = mesh;
                    piece.meshcollider.enabled = true;
                    break;

                case FragmentColliderSetting.NoCollider:

                    break;
            }


            piece.gameObject.AddComponent<Rigidbody>();
        }
    }
}
