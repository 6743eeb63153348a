/*
 * Transform flags: NoScaleOrReflection 6 is NoScale 2 plus bit 4, and OnlyTranslation 7 also sets
 * 1.
 */
using System;

namespace Spine {
	[Flags]
	public enum TransformMode {
		Normal = 0,
		OnlyTranslation = 7,
		NoRotationOrReflection = 1,
		NoScale = 2,
		NoScaleOrReflection = 6
	}
}
