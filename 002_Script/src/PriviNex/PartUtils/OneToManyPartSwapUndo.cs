/*
 * Undo record for swaps where one part became several or several became one. It keeps each part's
 * parent step and index, so redo removes the old parts and reinserts the new ones, and undo does
 * the reverse. Index and ParentStep are read when a swap is recorded, so the old parts have to be
 * in place at that moment.
 */
using System.Collections.Generic;

namespace PriviNex.PartUtils
{
    public class OneToManyPartSwapUndo : UndoAction
    {
        public List<LDrawPart> fromParts;
        public List<LDrawPart> toParts;
        private readonly Dictionary<LDrawPart, LDrawStep> partToParentStepMap;
        private readonly Dictionary<LDrawPart, int> partToIndexMap;

        public OneToManyPartSwapUndo()
        {
            partToParentStepMap = new Dictionary<LDrawPart, LDrawStep>();
            partToIndexMap = new Dictionary<LDrawPart, int>();
            fromParts = new List<LDrawPart>();
            toParts = new List<LDrawPart>();
        }

        /// <summary>
        /// Every new part is filed at the replaced part's step and index; recording the same part
        /// twice throws from Dictionary.Add.
        /// </summary>
        public void AddSwapedPart(LDrawPart fromPart, List<LDrawPart> toParts)
        {
            fromParts.Add(fromPart);
            this.toParts.AddRange(toParts);
            partToParentStepMap.Add(fromPart, fromPart.ParentStep);
            partToIndexMap.Add(fromPart, fromPart.Index);

            foreach (var part in toParts)
            {
                partToParentStepMap.Add(part, fromPart.ParentStep);
                partToIndexMap.Add(part, fromPart.Index);
            }
        }

        /// <summary>
        /// The single new part takes the step and index of the first part in the list; with an
        /// empty list it is filed with index int.MaxValue and no step.
        /// </summary>
        public void AddSwapedPart(List<LDrawPart> fromParts, LDrawPart toPart)
        {
            this.fromParts.AddRange(fromParts);
            this.toParts.Add(toPart);
            int partIndex = int.MaxValue;
            LDrawStep parentStep = null;

            foreach (var part in fromParts)
            {
                partToParentStepMap.Add(part, part.ParentStep);
                partToIndexMap.Add(part, part.Index);

                if (parentStep == null)
                {
                    partIndex = part.Index;
                    parentStep = part.ParentStep;
                }
            }

            partToIndexMap.Add(toPart, partIndex);
            partToParentStepMap.Add(toPart, parentStep);
        }

        /// <summary>
        /// All old parts are removed before any new one is inserted, and undo mirrors this order.
        /// </summary>
        public override void redo()
        {
            setEditingPart();
            BLStudioWrapper.Instance.removeBricks(fromParts, false, false, true);
            foreach (var part in toParts)
            {
                BLStudioWrapper.Instance.insertBrick(partToParentStepMap[part], part, partToIndexMap[part], false,
                    true);
            }
        }

        public override void undo()
        {
            setEditingPart();
            BLStudioWrapper.Instance.removeBricks(toParts, false, false, true);

            foreach (var part in fromParts)
            {
                BLStudioWrapper.Instance.insertBrick(partToParentStepMap[part], part, partToIndexMap[part], false,
                    true);
            }
        }
    }
}
