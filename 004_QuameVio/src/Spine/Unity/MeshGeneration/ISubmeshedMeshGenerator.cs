using System.Collections.Generic;

namespace Spine.Unity.MeshGeneration {
	/// <summary>
	/// Two-step generation. Call GenerateInstruction first, then pass its result to GenerateMesh.
	/// </summary>
	public interface ISubmeshedMeshGenerator {
		/// <summary> In case you already have a Skeleton to read regions and attachments and other data from, use this.</summary>
		SubmeshedMeshInstruction GenerateInstruction (Skeleton skeleton);

		/// <summary>Generates a SubmeshedAttachmentMesh from prepared instructions from GenerateInstruction().</summary>
		MeshAndMaterials GenerateMesh (SubmeshedMeshInstruction wholeMeshInstruction);

		/// <summary>
		/// Slots listed here are where the generated mesh is split into separate submeshes.
		/// </summary>
		List<Slot> Separators { get; }
		float ZSpacing { get; set; }
		bool PremultiplyVertexColors { get; set; }
		bool AddNormals { get; set; }
		bool AddTangents { get; set; }
	}
}
