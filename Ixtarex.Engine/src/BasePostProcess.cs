/*
 * Runs a single-pass blit post-process through a material loaded from a file, handing over the
 * source depth texture as well when constructed with useDepth. When the loaded material raises
 * DataChanged, the handler reloads it through the same UpdateMaterial path. Subclasses push their
 * values in UpdateMaterialParameters, which is called right before each blit.
 */
using System;

namespace Ixtarex.Engine
{
	public class BasePostProcess : IPostProcess, IDisposable
	{
        private bool useDepth;
		protected Material material;
        private string materialFileName;

		public BasePostProcess(string materialFileName, bool useDepth = false)
		{
            this.materialFileName = materialFileName;
            this.useDepth = useDepth;
			// UpdateMaterial is virtual and runs inside this constructor, so a subclass override
			// executes before the subclass's own constructor body has set any of its fields.
			UpdateMaterial();
		}

		private void material_DataChanged()
		{
			UpdateMaterial();
		}
		
		protected virtual void UpdateMaterial()
		{
			// Disposing first also detaches material_DataChanged from the old material, so only
			// the freshly loaded instance can trigger the next reload.
			DisposeMaterial();
			material = Material.FromFile(materialFileName, "");
			material.DataChanged += material_DataChanged;
		}

		public virtual void PostProcess(RenderTarget source, RenderTarget target, RenderInfo renderInfo, int pass)
        {
            this.UpdateMaterialParameters(material);
            if (!this.useDepth)
                target.BlitTexture(source.ColorTexture, material, BlitTextureOptions.None);
            else
                target.BlitTexture(source.ColorTexture, source.DepthTexture, material, BlitTextureOptions.None);
        }

		/// <summary>
		/// The post-process counts as enabled exactly while a material is held; after Dispose this
		/// turns false.
		/// </summary>
		public virtual bool PostProcessEnabled
		{
			get { return material != null; }
		}

		public string RenderLayer
		{
			get { return ""; }
		}

		public bool ForceUseTargetDepth
		{
			get { return false; }
		}

		public virtual int PostProcessPassCount
		{
			get { return 1; }
		}

		protected virtual void UpdateMaterialParameters(Material material)
		{
		}

		public virtual void Dispose()
		{
			DisposeMaterial();
		}

		protected virtual void DisposeMaterial()
		{
            if (material != null)
            {
                material.DataChanged -= material_DataChanged;
                material.Dispose();
                material = null;
            }
		}
	}
}
