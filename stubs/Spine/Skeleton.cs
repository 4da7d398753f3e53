// Stand-in for the Spine runtime's skeleton model (Spine namespace: data, skeleton, bones, slots, skins; the real runtime can't be had here).
// No skeleton file is read: a SkeletonData holds what code adds (AddBone, AddAnimation);
// bones' world transforms are computed from their local values as Spine does (no IK solving, no meshes).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>A list exposing its backing array (Items) as Spine's does.</summary>
    public partial class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[0];
        public int Count;

        public ExposedList()
        {
        }

        public void Add(T item)
        {
            if (Count == Items.Length)
            {
                Array.Resize(ref Items, Math.Max(4, Items.Length * 2));
            }
            Items[Count++] = item;
        }

        public void Clear()
        {
            Array.Clear(Items, 0, Count);
            Count = 0;
        }

        public T[] ToArray()
        {
            T[] result = new T[Count];
            Array.Copy(Items, result, Count);
            return result;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return Items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static partial class MathUtils
    {
        public const float PI = 3.1415927f;
        public const float RadDeg = 180f / PI;
        public const float DegRad = PI / 180f;

        /// <summary>
        /// These methods compute sine, cosine and arctangent with System.Math. Spine's MathUtils
        /// reads sine and cosine from a lookup table, so its results can differ slightly from
        /// these.
        /// </summary>
        public static float CosDeg(float degrees) { return (float)Math.Cos(degrees * DegRad); }
        public static float SinDeg(float degrees) { return (float)Math.Sin(degrees * DegRad); }
        public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
    }

    public partial class BoneData
    {
        public int Index { get; private set; }
        public string Name { get; private set; }
        public BoneData Parent { get; private set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float Rotation { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }
        public float ShearX { get; set; }
        public float ShearY { get; set; }

        public BoneData(int index, string name, BoneData parent)
        {
            if (index < 0) throw new ArgumentException("index must be >= 0", "index");
            if (name == null) throw new ArgumentNullException("name");
            Index = index;
            Name = name;
            Parent = parent;
            ScaleX = 1f;
            ScaleY = 1f;
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public partial class SlotData
    {
        public int Index { get; private set; }
        public string Name { get; private set; }
        public BoneData BoneData { get; private set; }
        public float R { get; set; }
        public float G { get; set; }
        public float B { get; set; }
        public float A { get; set; }
        public string AttachmentName { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public partial class EventData
    {
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>An event key of an animation, fired by the AnimationState when the track passes its time.</summary>
    public partial class Event
    {
        public EventData Data { get; private set; }
        public int Int { get; set; }
        public string String { get; set; }

        public override string ToString()
        {
            return Data.Name;
        }
    }

    public abstract partial class Attachment
    {
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Attachments keyed by slot index and attachment name.</summary>
    public partial class Skin
    {
        private readonly Dictionary<KeyValuePair<int, string>, Attachment> attachments = new Dictionary<KeyValuePair<int, string>, Attachment>();

        public string Name { get; private set; }

        public Attachment GetAttachment(int slotIndex, string name)
        {
            Attachment attachment;
            attachments.TryGetValue(new KeyValuePair<int, string>(slotIndex, name), out attachment);
            return attachment;
        }

        /// <summary>When this skin is replaced by another: attach the new skin's attachments where the old one's were attached.</summary>
        internal void AttachAll(Skeleton skeleton, Skin oldSkin)
        {
            foreach (KeyValuePair<KeyValuePair<int, string>, Attachment> entry in oldSkin.attachments)
            {
                Slot slot = skeleton.Slots.Items[entry.Key.Key];
                if (slot.Attachment == entry.Value)
                {
                    Attachment attachment = GetAttachment(entry.Key.Key, entry.Key.Value);
                    if (attachment != null)
                    {
                        slot.Attachment = attachment;
                    }
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public partial class IkConstraintData
    {
        public List<BoneData> Bones = new List<BoneData>();
        public BoneData Target { get; set; }
        public float Mix { get; set; }
        public int BendDirection { get; set; }
    }

    public partial class IkConstraint
    {
        public IkConstraintData Data { get; private set; }
        public ExposedList<Bone> Bones = new ExposedList<Bone>();
        public Bone Target { get; set; }
        public float Mix { get; set; }
        public int BendDirection { get; set; }

        public IkConstraint(IkConstraintData data, Skeleton skeleton)
        {
            Data = data;
            Mix = data.Mix;
            BendDirection = data.BendDirection;
            foreach (BoneData boneData in data.Bones)
            {
                Bones.Add(skeleton.FindBone(boneData.Name));
            }
            Target = data.Target == null ? null : skeleton.FindBone(data.Target.Name);
        }
    }

    /// <summary>The setup data of a skeleton: bones (parents before children), slots, skins, events, animations.</summary>
    public partial class SkeletonData
    {
        public string Name { get; set; }
        public ExposedList<BoneData> Bones = new ExposedList<BoneData>();
        public ExposedList<SlotData> Slots = new ExposedList<SlotData>();
        public ExposedList<Skin> Skins = new ExposedList<Skin>();
        public ExposedList<Animation> Animations = new ExposedList<Animation>();
        public ExposedList<IkConstraintData> IkConstraints = new ExposedList<IkConstraintData>();
        public Skin DefaultSkin { get; set; }

        /// <summary>
        /// A null name matches no bone, so this returns null; FindSkin and FindAnimation below do
        /// the same. Spine's SkeletonData lookups throw ArgumentNullException for a null name.
        /// </summary>
        public BoneData FindBone(string boneName)
        {
            foreach (BoneData bone in Bones)
            {
                if (bone.Name == boneName) return bone;
            }
            return null;
        }

        public Skin FindSkin(string skinName)
        {
            foreach (Skin skin in Skins)
            {
                if (skin.Name == skinName) return skin;
            }
            return null;
        }

        /// <summary>The animation of that name, or null (as Spine answers).</summary>
        public Animation FindAnimation(string animationName)
        {
            foreach (Animation animation in Animations)
            {
                if (animation.Name == animationName) return animation;
            }
            return null;
        }

        // ----- building (code and tests; the real data comes from a skeleton file) -----

        public BoneData AddBone(string name, string parentName = null, float x = 0f, float y = 0f, float rotation = 0f)
        {
            BoneData parent = parentName == null ? null : FindBone(parentName);
            BoneData bone = new BoneData(Bones.Count, name, parent) { X = x, Y = y, Rotation = rotation };
            Bones.Add(bone);
            return bone;
        }

        public Animation AddAnimation(string name, float duration)
        {
            Animation animation = new Animation(name, new ExposedList<Timeline>(), duration);
            Animations.Add(animation);
            return animation;
        }

        public override string ToString()
        {
            return Name ?? base.ToString();
        }
    }

    /// <summary>A bone of a skeleton: local values and the world transform computed by UpdateWorldTransform.</summary>
    public partial class Bone
    {
        public BoneData data;
        public Skeleton skeleton;
        public Bone parent;
        public ExposedList<Bone> children = new ExposedList<Bone>();
        public float x, y, rotation, scaleX, scaleY, shearX, shearY;
        public float a, b, worldX;
        public float c, d, worldY;

        public Bone(BoneData data, Skeleton skeleton, Bone parent)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (skeleton == null) throw new ArgumentNullException("skeleton");
            this.data = data;
            this.skeleton = skeleton;
            this.parent = parent;
            SetToSetupPose();
        }

        public BoneData Data { get { return data; } }
        public float X { get { return x; } set { x = value; } }
        public float Y { get { return y; } set { y = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public float WorldX { get { return worldX; } }
        public float WorldY { get { return worldY; } }
        public float WorldRotationX { get { return MathUtils.Atan2(c, a) * MathUtils.RadDeg; } }
        public float WorldScaleX { get { return (float)Math.Sqrt(a * a + c * c); } }
        public float WorldScaleY { get { return (float)Math.Sqrt(b * b + d * d); } }

        public void SetToSetupPose()
        {
            x = data.X;
            y = data.Y;
            rotation = data.Rotation;
            scaleX = data.ScaleX;
            scaleY = data.ScaleY;
            shearX = data.ShearX;
            shearY = data.ShearY;
        }

        /// <summary>
        /// Every child bone takes its parent's full matrix here, with rotation, scale and shear all
        /// inherited. Spine's bones also have transform modes that drop inherited rotation or
        /// scale, which this stub lacks.
        /// </summary>
        public void UpdateWorldTransform()
        {
            float rotationY = rotation + 90f + shearY;
            float la = MathUtils.CosDeg(rotation + shearX) * scaleX, lb = MathUtils.CosDeg(rotationY) * scaleY;
            float lc = MathUtils.SinDeg(rotation + shearX) * scaleX, ld = MathUtils.SinDeg(rotationY) * scaleY;
            if (parent == null)
            {
                float px = x, py = y;
                if (skeleton.flipX)
                {
                    px = -px;
                    la = -la;
                    lb = -lb;
                }
                if (skeleton.flipY)
                {
                    py = -py;
                    lc = -lc;
                    ld = -ld;
                }
                a = la * skeleton.scaleX;
                b = lb * skeleton.scaleX;
                c = lc * skeleton.scaleY;
                d = ld * skeleton.scaleY;
                worldX = px * skeleton.scaleX + skeleton.x;
                worldY = py * skeleton.scaleY + skeleton.y;
                return;
            }
            float pa = parent.a, pb = parent.b, pc = parent.c, pd = parent.d;
            worldX = pa * x + pb * y + parent.worldX;
            worldY = pc * x + pd * y + parent.worldY;
            a = pa * la + pb * lc;
            b = pa * lb + pb * ld;
            c = pc * la + pd * lc;
            d = pc * lb + pd * ld;
        }

        public override string ToString()
        {
            return data.Name;
        }
    }

    public partial class Slot
    {
        public SlotData data;
        public Bone bone;
        public float r, g, b, a;
        private Attachment attachment;

        public Slot(SlotData data, Bone bone)
        {
            if (data == null) throw new ArgumentNullException("data");
            if (bone == null) throw new ArgumentNullException("bone");
            this.data = data;
            this.bone = bone;
            SetToSetupPose();
        }

        public float R { get { return r; } set { r = value; } }
        public float G { get { return g; } set { g = value; } }
        public float B { get { return b; } set { b = value; } }
        public float A { get { return a; } set { a = value; } }

        public Attachment Attachment
        {
            get { return attachment; }
            set { attachment = value; }
        }

        public void SetToSetupPose()
        {
            r = data.R;
            g = data.G;
            b = data.B;
            a = data.A;
            attachment = data.AttachmentName == null ? null : bone.skeleton.GetAttachment(data.Index, data.AttachmentName);
        }

        public override string ToString()
        {
            return data.Name;
        }
    }

    /// <summary>A posed instance of SkeletonData.</summary>
    public partial class Skeleton
    {
        public SkeletonData data;
        public ExposedList<Bone> bones = new ExposedList<Bone>();
        public ExposedList<Slot> slots = new ExposedList<Slot>();
        public ExposedList<Slot> drawOrder = new ExposedList<Slot>();
        public ExposedList<IkConstraint> ikConstraints = new ExposedList<IkConstraint>();
        public Skin skin;
        public float r = 1f, g = 1f, b = 1f, a = 1f;
        public bool flipX, flipY;
        public float scaleX = 1f, scaleY = 1f;
        public float x, y;

        public Skeleton(SkeletonData data)
        {
            if (data == null) throw new ArgumentNullException("data");
            this.data = data;
            foreach (BoneData boneData in data.Bones)
            {
                Bone parent = boneData.Parent == null ? null : bones.Items[boneData.Parent.Index];
                Bone bone = new Bone(boneData, this, parent);
                if (parent != null)
                {
                    parent.children.Add(bone);
                }
                bones.Add(bone);
            }
            foreach (SlotData slotData in data.Slots)
            {
                Slot slot = new Slot(slotData, bones.Items[slotData.BoneData.Index]);
                slots.Add(slot);
                drawOrder.Add(slot);
            }
            foreach (IkConstraintData ikData in data.IkConstraints)
            {
                ikConstraints.Add(new IkConstraint(ikData, this));
            }
            UpdateWorldTransform();
        }

        public SkeletonData Data { get { return data; } }
        public ExposedList<Bone> Bones { get { return bones; } }
        public ExposedList<Slot> Slots { get { return slots; } }
        public ExposedList<IkConstraint> IkConstraints { get { return ikConstraints; } }
        public Skin Skin { get { return skin; } set { SetSkin(value); } }
        public float A { get { return a; } set { a = value; } }
        public bool FlipX { get { return flipX; } set { flipX = value; } }
        public bool FlipY { get { return flipY; } set { flipY = value; } }

        public void UpdateWorldTransform()
        {
            for (int i = 0; i < bones.Count; i++)
            {
                bones.Items[i].UpdateWorldTransform();
            }
        }

        public void SetToSetupPose()
        {
            SetBonesToSetupPose();
            SetSlotsToSetupPose();
        }

        public void SetBonesToSetupPose()
        {
            foreach (Bone bone in bones)
            {
                bone.SetToSetupPose();
            }
            foreach (IkConstraint constraint in ikConstraints)
            {
                constraint.Mix = constraint.Data.Mix;
                constraint.BendDirection = constraint.Data.BendDirection;
            }
        }

        public void SetSlotsToSetupPose()
        {
            drawOrder.Clear();
            foreach (Slot slot in slots)
            {
                drawOrder.Add(slot);
                slot.SetToSetupPose();
            }
        }

        public Bone FindBone(string boneName)
        {
            if (boneName == null) throw new ArgumentNullException("boneName");
            foreach (Bone bone in bones)
            {
                if (bone.data.Name == boneName) return bone;
            }
            return null;
        }

        public Slot FindSlot(string slotName)
        {
            if (slotName == null) throw new ArgumentNullException("slotName");
            foreach (Slot slot in slots)
            {
                if (slot.data.Name == slotName) return slot;
            }
            return null;
        }

        /// <summary>Sets the skin by name; throws when the data has no such skin, as Spine does.</summary>
        public void SetSkin(string skinName)
        {
            Skin found = data.FindSkin(skinName);
            if (found == null) throw new ArgumentException("Skin not found: " + skinName, "skinName");
            SetSkin(found);
        }

        public void SetSkin(Skin newSkin)
        {
            if (newSkin != null)
            {
                if (skin != null)
                {
                    newSkin.AttachAll(this, skin);
                }
                else
                {
                    foreach (Slot slot in slots)
                    {
                        string name = slot.data.AttachmentName;
                        if (name != null)
                        {
                            Attachment attachment = newSkin.GetAttachment(slot.data.Index, name);
                            if (attachment != null)
                            {
                                slot.Attachment = attachment;
                            }
                        }
                    }
                }
            }
            skin = newSkin;
        }

        public Attachment GetAttachment(int slotIndex, string attachmentName)
        {
            if (attachmentName == null) throw new ArgumentNullException("attachmentName");
            if (skin != null)
            {
                Attachment attachment = skin.GetAttachment(slotIndex, attachmentName);
                if (attachment != null) return attachment;
            }
            return data.DefaultSkin == null ? null : data.DefaultSkin.GetAttachment(slotIndex, attachmentName);
        }

        /// <summary>Attaches by name (null clears the slot); throws for an unknown slot or attachment, as Spine does.</summary>
        public void SetAttachment(string slotName, string attachmentName)
        {
            if (slotName == null) throw new ArgumentNullException("slotName");
            Slot slot = FindSlot(slotName);
            if (slot == null) throw new Exception("Slot not found: " + slotName);
            Attachment attachment = null;
            if (attachmentName != null)
            {
                attachment = GetAttachment(slot.data.Index, attachmentName);
                if (attachment == null) throw new Exception("Attachment not found: " + attachmentName + ", for slot: " + slotName);
            }
            slot.Attachment = attachment;
        }

        /// <summary>Sets the skeleton's tint (the project's copy has this as a member).</summary>
        public void SetColor(UnityEngine.Color color)
        {
            r = color.r;
            g = color.g;
            b = color.b;
            a = color.a;
        }

        public override string ToString()
        {
            return data.Name ?? base.ToString();
        }
    }
}
