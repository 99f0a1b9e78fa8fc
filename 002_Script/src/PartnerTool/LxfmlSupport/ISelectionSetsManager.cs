/*
 * Contract for managing named selection sets on an LDraw file: creating and removing set groups,
 * adding or removing parts in a set, clearing a file's sets and listing them.
 */
using System.Collections.Generic;

namespace PartnerTool.LxfmlSupport
{
    public interface ISelectionSetsManager
    {
        SelectionSet CreateSelectionSetGroup(LDrawFile file, string selectionSetName);
        void AddBrickToSelectionSetGroup(SelectionSet selectionSet, LDrawPart brick);
        void RemoveBrickFromSelectionSetGroup(SelectionSet selectionSet, LDrawPart brick);
        void RemoveSelectionSetGroup(LDrawFile file, SelectionSet selectionSet);
        void ClearSelectionSetsOnFile(LDrawFile file);
        List<SelectionSet> GetSelectionSets(LDrawFile file);
    }
}
