/*
 * Stores the shapes of a metaball field in one native list per shape kind, plus an ordered list of
 * type/index pairs that records the order shapes were added across kinds, and sums their
 * contributions at a point. Initialize must run first to allocate the lists; CleanUp frees them
 * and ClearData only empties them. InsertMetaball appends a shape and returns its index within its
 * kind's list, and that index is what UpdateMetaball and RemoveMetaball take. Removal never
 * shrinks a list, so each handed-out index stays valid until ClearData or CleanUp. _PeekVoxelId
 * reads all of this to compute one field value.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

using static Unity.Mathematics.math;
using static Sollevik.Metaball.Internal.MetaballExtensions;

namespace Sollevik.Metaball.Internal
{
	/// <summary>
	/// Copying this struct copies the list handles, so copies share the same list storage, while
	/// the counters and flags are copied by value.
	/// </summary>
	public struct NativeVoxelTree
    {
        /// <summary>
        /// This attribute turns off Unity's container safety checks for the field, so jobs given
        /// this struct are not tracked by the safety system for these lists; every list below
        /// carries it too.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        public NativeList<MetaBall> MetaObjectList_Ball;
        [NativeDisableContainerSafetyRestriction]
        public NativeList<MetaEllipse> MetaObjectList_Ellipse;
        [NativeDisableContainerSafetyRestriction]
        public NativeList<MetaDiamond> MetaObjectList_Diamond;
        [NativeDisableContainerSafetyRestriction]
        public NativeList<MetaCone> MetaObjectList_Cone;
        [NativeDisableContainerSafetyRestriction]
        public NativeList<MetaBox> MetaObjectList_Box;
        [NativeDisableContainerSafetyRestriction]
        public NativeList<MetaSuper> MetaObjectList_Super;
        [NativeDisableContainerSafetyRestriction]
        public NativeList<MetaPolygon> MetaObjectList_Polygon;
        [NativeDisableContainerSafetyRestriction]
        public NativeList<MetaIcosahedron> MetaObjectList_Icosahedron;

        /// <summary>
        /// Holds one entry per inserted non-Disabled shape, in insertion order; a shape's OrderID
        /// is the index of its entry here, and entry.ObjectID is the shape's index in its own
        /// kind's list.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        public NativeList <MetaEntry> OrderedMetaList;

        /// <summary>
        /// Counts the shapes added per kind; as long as only these methods change them, each equals
        /// its list's Length, because InsertMetaball bumps both and removal shrinks neither.
        /// </summary>
        public int Balls;
        public int Boxes;
        public int Ellipses;
        public int Diamonds;
        public int Cones;
        public int Supers;
        public int Polygons;
        public int Icosahedrons;


        /// <summary>
        /// Is 1 after Initialize and 0 by default or after CleanUp; it is read through IsCreated.
        /// </summary>
        int isCreated;

        /// <summary>
        /// Every sum in _PeekVoxelId starts from this value.
        /// </summary>
        public float InitialValue;
        /// <summary>
        /// When set, the running sum is clamped after each single shape, so the order in which
        /// shapes are summed changes the result.
        /// </summary>
        public bool ApplyLimit;
        /// <summary>
        /// Selects whether _PeekVoxelId walks OrderedMetaList in insertion order or loops kind by
        /// kind.
        /// </summary>
        public bool OrderMode;

        public float RootSize;

        public bool IsCreated
        {
            get{
                if (isCreated == 1)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Allocates every list with initial capacity 10 using the Persistent allocator, so the
        /// lists live until CleanUp disposes them.
        /// </summary>
        public void Initialize()
        {
            MetaObjectList_Ball = new NativeList<MetaBall>(10, Allocator.Persistent);
            MetaObjectList_Ellipse = new NativeList<MetaEllipse>(10, Allocator.Persistent);
            MetaObjectList_Diamond = new NativeList<MetaDiamond>(10, Allocator.Persistent);
            MetaObjectList_Cone = new NativeList<MetaCone>(10, Allocator.Persistent);
            MetaObjectList_Box = new NativeList<MetaBox>(10, Allocator.Persistent);
            MetaObjectList_Super = new NativeList<MetaSuper>(10, Allocator.Persistent);
            MetaObjectList_Polygon = new NativeList<MetaPolygon>(10, Allocator.Persistent);
            MetaObjectList_Icosahedron = new NativeList<MetaIcosahedron>(10, Allocator.Persistent);

            OrderedMetaList = new NativeList<MetaEntry>(10, Allocator.Persistent);

            Balls = 0;
            Boxes = 0;
            Ellipses = 0;
            Diamonds = 0;
            Cones = 0;
            Supers = 0;
            Polygons = 0;
            Icosahedrons = 0;

            isCreated = 1;
        }

        /// <summary>
        /// Returns InitialValue plus each shape's EvaluateCellValue at the point (Pos_X, Pos_Y,
        /// Pos_Z). With no shapes, it returns InitialValue unclamped.
        /// </summary>
        public float _PeekVoxelId(float Pos_X, float Pos_Y, float Pos_Z, float shrink = 0, int borderValue = 0)
        {

            float voxelvalue = InitialValue;

            // In order mode the clamp range is 0..255, so a negative running sum is lifted to 0
            // before the next shape. With InitialValue 0 and shapes adding -100 then +300, the sum
            // becomes 0 and then 255.
            if (OrderMode == true)
            {
                for (int i = 0; i < OrderedMetaList.Length; i++)
                {
                    // entry.ObjectID indexes the list chosen by entry.MetaObjectType, the same
                    // list InsertMetaball put the shape in.
                    MetaEntry entry = OrderedMetaList[i];
                    switch (entry.MetaObjectType)
                    {
                        case MetaType.Sphere:
                            voxelvalue += MetaObjectList_Ball[entry.ObjectID].EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);
                            break;
                        case MetaType.Ellypse:
                            voxelvalue += MetaObjectList_Ellipse[entry.ObjectID].EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);
                            break;
                        case MetaType.Diamond:
                            voxelvalue += MetaObjectList_Diamond[entry.ObjectID].EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);
                            break;
                        case MetaType.Cone:
                            voxelvalue += MetaObjectList_Cone[entry.ObjectID].EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);
                            break;
                        case MetaType.Box:
                            voxelvalue += MetaObjectList_Box[entry.ObjectID].EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);
                            break;
                        case MetaType.Super:
                            voxelvalue += MetaObjectList_Super[entry.ObjectID].EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);
                            break;
                        case MetaType.Polygon:
                            voxelvalue += MetaObjectList_Polygon[entry.ObjectID].EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);
                            break;
                        case MetaType.Icosahedron:
                            voxelvalue += MetaObjectList_Icosahedron[entry.ObjectID].EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);
                            break;
                        // Disabled or unknown types add nothing to the sum.
                        case MetaType.Disabled:
                        default:
                            break;
                    }
                    if (ApplyLimit == true)
                    {
                        voxelvalue = clamp(voxelvalue, 0, 255);
                    }
                }
                return voxelvalue;
            }

            // Without order mode, the loops run to the counters rather than to OrderedMetaList, in
            // a fixed kind sequence: balls, boxes, diamonds, cones, ellipses, supers, polygons,
            // icosahedrons. The clamp range here is -255..255. For a ball adding -100 and a box
            // adding +300, the sum goes -100 and then 200, where order mode would give 255.
            for (int index = 0; index < Balls; index++)
            {
                voxelvalue += MetaObjectList_Ball.ElementAt(index).EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);

                if (ApplyLimit == true)
                {
                    voxelvalue = clamp(voxelvalue, -255, 255);
                }
            }

            for (int index = 0; index < Boxes; index++)
            {
                voxelvalue += MetaObjectList_Box.ElementAt(index).EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);

                if (ApplyLimit == true)
                {
                    voxelvalue = clamp(voxelvalue, -255, 255);
                }
            }

            for (int index = 0; index < Diamonds; index++)
            {
                voxelvalue += MetaObjectList_Diamond.ElementAt(index).EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);

                if (ApplyLimit == true)
                {
                    voxelvalue = clamp(voxelvalue, -255, 255);
                }
            }

            for (int index = 0; index < Cones; index++)
            {
                voxelvalue += MetaObjectList_Cone.ElementAt(index).EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);

                if (ApplyLimit == true)
                {
                    voxelvalue = clamp(voxelvalue, -255, 255);
                }
            }

            for (int index = 0; index < Ellipses; index++)
            {
                voxelvalue += MetaObjectList_Ellipse.ElementAt(index).EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);

                if (ApplyLimit == true)
                {
                    voxelvalue = clamp(voxelvalue, -255, 255);
                }
            }

            for (int index = 0; index < Supers; index++)
            {
                voxelvalue += MetaObjectList_Super.ElementAt(index).EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);

                if (ApplyLimit == true)
                {
                    voxelvalue = clamp(voxelvalue, -255, 255);
                }
            }

            for (int index = 0; index < Polygons; index++)
            {
                voxelvalue += MetaObjectList_Polygon.ElementAt(index).EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);

                if (ApplyLimit == true)
                {
                    voxelvalue = clamp(voxelvalue, -255, 255);
                }
            }
            for (int index = 0; index < Icosahedrons; index++)
            {
                voxelvalue += MetaObjectList_Icosahedron.ElementAt(index).EvaluateCellValue(Pos_X, Pos_Y, Pos_Z);

                if (ApplyLimit == true)
                {
                    voxelvalue = clamp(voxelvalue, -255, 255);
                }
            }
            return voxelvalue;
            
        }


        /// <summary>
        /// Disposes each list that was allocated and zeroes the counters and the created flag; the
        /// IsCreated guards make a repeated call, or one before Initialize, skip the Dispose calls.
        /// </summary>
        public void CleanUp()
        {
            if (MetaObjectList_Ball.IsCreated)
                MetaObjectList_Ball.Dispose();
            if (MetaObjectList_Ellipse.IsCreated)
                MetaObjectList_Ellipse.Dispose();
            if (MetaObjectList_Diamond.IsCreated)
                MetaObjectList_Diamond.Dispose();
            if (MetaObjectList_Cone.IsCreated)
                MetaObjectList_Cone.Dispose();
            if (MetaObjectList_Box.IsCreated)
                MetaObjectList_Box.Dispose();
            if (MetaObjectList_Super.IsCreated)
                MetaObjectList_Super.Dispose();
            if (MetaObjectList_Polygon.IsCreated)
                MetaObjectList_Polygon.Dispose();
            if (MetaObjectList_Icosahedron.IsCreated)
                MetaObjectList_Icosahedron.Dispose();

            if (OrderedMetaList.IsCreated)
                OrderedMetaList.Dispose();


            // The counters are reset along with the lists, so the per-kind loops in _PeekVoxelId
            // do not index storage that is gone.
            Balls = Boxes = Ellipses = Diamonds = Cones = Supers = Polygons = Icosahedrons = 0;

            isCreated = 0;
        }

        /// <summary>
        /// Appends a shape built from metaObject to the list for its kind and returns the index it
        /// landed at, which serves as its ObjectID. For Disabled it stores nothing and returns -1.
        /// </summary>
        internal int InsertMetaball(MetaBall_GameObject metaObject)
        {
            // This is read before the entry is appended below, so it equals the new entry's index:
            // with 3 entries already present, the shape gets OrderID 3 and its entry lands at
            // index 3.
            int orderID = OrderedMetaList.Length;

            int objectID = -1;

            switch (metaObject.MetaObjectType)
            {
                case MetaType.Sphere:
                    // Length before Add is the index Add gives the new item, so 2 existing balls
                    // give objectID 2.
                    objectID = MetaObjectList_Ball.Length;
                    MetaBall item = new MetaBall(metaObject);
                    item.OrderID = orderID;
                    MetaObjectList_Ball.Add(item);
                    Balls++;
                    break;
                case MetaType.Ellypse:
                    objectID = MetaObjectList_Ellipse.Length;
                    MetaEllipse item2 = new MetaEllipse(metaObject); 
                    item2.OrderID = orderID; 
                    MetaObjectList_Ellipse.Add(item2);
                    Ellipses++;
                    break;
                case MetaType.Diamond:
                    objectID = MetaObjectList_Diamond.Length;
                    MetaDiamond item3 = new MetaDiamond(metaObject);
                    item3.OrderID = orderID;
                    MetaObjectList_Diamond.Add(item3);
                    Diamonds++;
                    break;
                case MetaType.Cone:
                    objectID = MetaObjectList_Cone.Length;
                    MetaCone item4 = new MetaCone(metaObject);
                    item4.OrderID = orderID;
                    MetaObjectList_Cone.Add(item4);
                    Cones++;
                    break;
                case MetaType.Box:
                    objectID = MetaObjectList_Box.Length;
                    MetaBox item5= new MetaBox(metaObject);
                    item5.OrderID = orderID;
                    MetaObjectList_Box.Add(item5);
                    Boxes++;
                    break;
                case MetaType.Super:
                    objectID = MetaObjectList_Super.Length;
                    MetaSuper item6 = new MetaSuper(metaObject);
                    item6.OrderID = orderID;
                    MetaObjectList_Super.Add(item6);
                    Supers++;
                    break;
                case MetaType.Polygon:
                    objectID = MetaObjectList_Polygon.Length;
                    MetaPolygon item7 = new MetaPolygon(metaObject);
                    item7.OrderID = orderID;
                    MetaObjectList_Polygon.Add(item7);
                    Polygons++;
                    break;
                case MetaType.Icosahedron:
                    objectID = MetaObjectList_Icosahedron.Length;
                    MetaIcosahedron item8 = new MetaIcosahedron(metaObject);
                    item8.OrderID = orderID;
                    MetaObjectList_Icosahedron.Add(item8);
                    Icosahedrons++;
                    break;
                case MetaType.Disabled:
                default:
                    break;
            }

            // Only real shapes get an entry, so for Disabled the orderID computed above is not
            // used and the next shape inserted receives it.
            if (metaObject.MetaObjectType != MetaType.Disabled)
            {
                MetaEntry entry = new MetaEntry();
                entry.MetaObjectType = metaObject.MetaObjectType;
                entry.ObjectID = objectID;
                OrderedMetaList.Add(entry);
            }

            return objectID;
        }

        /// <summary>
        /// Rebuilds the shape at ObjectID from metaObject's current settings, keeps its OrderID,
        /// and rewrites its ordered entry. ObjectID must be an index InsertMetaball returned for
        /// the kind that metaObject.MetaObjectType names now, since that type picks which list is
        /// indexed.
        /// </summary>
        internal void UpdateMetaball(MetaBall_GameObject metaObject, int ObjectID)
        {
            int i_order = 0;
            // The constructor builds a fresh struct without the old OrderID, so each case reads
            // OrderID from the old element first and sets it on the new one.
            switch (metaObject.MetaObjectType)
            {
                case MetaType.Sphere:
                    i_order = MetaObjectList_Ball[ObjectID].OrderID;
                    MetaObjectList_Ball[ObjectID] = new MetaBall(metaObject) { OrderID = i_order };
                    break;
                case MetaType.Ellypse:
                    i_order = MetaObjectList_Ellipse[ObjectID].OrderID;
                    MetaObjectList_Ellipse[ObjectID] = new MetaEllipse(metaObject) { OrderID = i_order };
                    break;
                case MetaType.Diamond:
                    i_order = MetaObjectList_Diamond[ObjectID].OrderID;
                    MetaObjectList_Diamond[ObjectID] = new MetaDiamond(metaObject) { OrderID = i_order };
                    break;
                case MetaType.Cone:
                    i_order = MetaObjectList_Cone[ObjectID].OrderID;
                    MetaObjectList_Cone[ObjectID] = new MetaCone(metaObject) { OrderID = i_order };
                    break;
                case MetaType.Box:
                    i_order = MetaObjectList_Box[ObjectID].OrderID;
                    MetaObjectList_Box[ObjectID] = new MetaBox(metaObject) { OrderID = i_order };
                    break;
                case MetaType.Super:
                    i_order = MetaObjectList_Super[ObjectID].OrderID;
                    MetaObjectList_Super[ObjectID] = new MetaSuper(metaObject) { OrderID = i_order };
                    break;
                case MetaType.Polygon:
                    i_order = MetaObjectList_Polygon[ObjectID].OrderID;
                    MetaObjectList_Polygon[ObjectID] = new MetaPolygon(metaObject) { OrderID = i_order };
                    break;
                case MetaType.Icosahedron:
                    i_order = MetaObjectList_Icosahedron[ObjectID].OrderID;
                    MetaObjectList_Icosahedron[ObjectID] = new MetaIcosahedron(metaObject) { OrderID = i_order };
                    break;
                case MetaType.Disabled:
                default:
                    break;
            }

            // MetaGeneratorChunk.UpdateMetaObject turns a Disabled shape back before this, so
            // i_order is always this primitive's own entry.
            MetaEntry entry = OrderedMetaList.ElementAt(i_order);
            // entry is a local copy of the element, so only the assignment back into the list
            // changes it.
            entry.MetaObjectType = metaObject.MetaObjectType;
            entry.ObjectID = ObjectID;
            OrderedMetaList[i_order] = entry;

        }

        /// <summary>
        /// Marks the shape removed by setting its FinalMultiplier to 0 in place rather than
        /// deleting it. As a result, no other ObjectID, no OrderID and no entry shifts, and the
        /// counters and list lengths stay the same. The list is picked by
        /// metaObject.CurrentObjectType, not by MetaObjectType.
        /// </summary>
        internal void RemoveMetaball(MetaBall_GameObject metaObject, int ObjectID)
        {
            switch (metaObject.CurrentObjectType)
            {
                case MetaType.Sphere:
                    // item is a copy, so the assignment after the change is what stores it.
                    MetaBall item = MetaObjectList_Ball.ElementAt(ObjectID);
                    item.FinalMultiplier = 0;
                    MetaObjectList_Ball[ObjectID] = item;
                    break;
                case MetaType.Ellypse:
                    MetaEllipse item2 = MetaObjectList_Ellipse.ElementAt(ObjectID);
                    item2.FinalMultiplier = 0;
                    MetaObjectList_Ellipse[ObjectID] = item2;
                    break;
                case MetaType.Diamond:
                    MetaDiamond item3 = MetaObjectList_Diamond.ElementAt(ObjectID);
                    item3.FinalMultiplier = 0;
                    MetaObjectList_Diamond[ObjectID] = item3;
                    break;
                case MetaType.Cone:
                    MetaCone item4 = MetaObjectList_Cone.ElementAt(ObjectID);
                    item4.FinalMultiplier = 0;
                    MetaObjectList_Cone[ObjectID] = item4;
                    break;
                case MetaType.Box:
                    MetaBox item5 = MetaObjectList_Box.ElementAt(ObjectID);
                    item5.FinalMultiplier = 0;
                    MetaObjectList_Box[ObjectID] = item5;
                    break;
                case MetaType.Super:
                    MetaSuper item6 = MetaObjectList_Super.ElementAt(ObjectID);
                    item6.FinalMultiplier = 0;
                    MetaObjectList_Super[ObjectID] = item6;
                    break;
                case MetaType.Polygon:
                    MetaPolygon item7 = MetaObjectList_Polygon.ElementAt(ObjectID);
                    item7.FinalMultiplier = 0;
                    MetaObjectList_Polygon[ObjectID] = item7;
                    break;
                case MetaType.Icosahedron:
                    MetaIcosahedron item8 = MetaObjectList_Icosahedron.ElementAt(ObjectID);
                    item8.FinalMultiplier = 0;
                    MetaObjectList_Icosahedron[ObjectID] = item8;
                    break;
                case MetaType.Disabled:
                default:
                    break;
            }
        }

        /// <summary>
        /// Empties each allocated list but leaves isCreated set, so inserts can resume without
        /// Initialize. Every ObjectID and OrderID handed out before then becomes stale, and the
        /// next insert of each kind starts again at index 0.
        /// </summary>
        internal void ClearData()
        {
            if (MetaObjectList_Ball.IsCreated)
                MetaObjectList_Ball.Clear();
            if (MetaObjectList_Ellipse.IsCreated)
                MetaObjectList_Ellipse.Clear();
            if (MetaObjectList_Diamond.IsCreated)
                MetaObjectList_Diamond.Clear();
            if (MetaObjectList_Cone.IsCreated)
                MetaObjectList_Cone.Clear();
            if (MetaObjectList_Box.IsCreated)
                MetaObjectList_Box.Clear();
            if (MetaObjectList_Super.IsCreated)
                MetaObjectList_Super.Clear();
            if (MetaObjectList_Polygon.IsCreated)
                MetaObjectList_Polygon.Clear();
            if (MetaObjectList_Icosahedron.IsCreated)
                MetaObjectList_Icosahedron.Clear();
            if (OrderedMetaList.IsCreated)
                OrderedMetaList.Clear();

            // The counters return to zero with the lists, so the per-kind loops stop at the
            // emptied lengths.
            Balls = Boxes = Ellipses = Diamonds = Cones = Supers = Polygons = Icosahedrons = 0;

        }
    }

}
