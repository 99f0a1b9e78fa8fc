namespace Script.Utilities
{
    /// <summary>
    /// Models prepared for animated renders.
    /// </summary>
    public static class AnimatedRenderUtility
    {
        /// <summary>
        /// A copy of the file's active model whose steps add the parts in the building order asked for:
        /// the model's own steps, or one step for each part.
        /// </summary>
        public static LDrawFile CreateLDrawFileForAnimation(LDrawFile lDrawFile, KOGRendererConfig.BuildingSeqType sequenceType)
        {
            var source = lDrawFile.ActiveModel;
            var model = new LDrawModel
            {
                IsParsed = true,
                FileName = source.FileName,
                ModelName = source.ModelName,
                Description = source.Description
            };
            foreach (var step in source.Steps)
            {
                var animationStep = new LDrawStep();
                foreach (var part in step.SubParts)
                {
                    if (sequenceType == KOGRendererConfig.BuildingSeqType.ByPart && animationStep.SubPrimitives.Count > 0)
                    {
                        model.addStep(animationStep);
                        animationStep = new LDrawStep();
                    }

                    animationStep.addSubPrimitive(new LDrawPart(part), false);
                }

                if (animationStep.SubPrimitives.Count > 0)
                {
                    model.addStep(animationStep);
                }
            }

            var file = new LDrawFile { FilePath = lDrawFile.FilePath };
            foreach (var subModel in lDrawFile.SubModels)
            {
                if (subModel != source)
                {
                    file.SubModels.Add(subModel);
                }
            }

            file.ActiveModel = model;
            return file;
        }
    }
}
