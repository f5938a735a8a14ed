/*
 * Loader contract: load a texture for an atlas page from a path, and unload a texture.
 */
using System;

namespace Spine {
	public interface TextureLoader {
		void Load (AtlasPage page, string path);

		void Unload (Object texture);
	}
}
