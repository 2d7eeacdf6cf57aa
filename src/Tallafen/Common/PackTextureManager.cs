/*
 * Gathers named textures and packs them into one atlas. PrepareTexture adds a texture under a name
 * or replaces it. Pack copies all of them into the atlas, stores each one's area as a normalized
 * Rect and drops the source textures. SetTexture and SetSprite then point an object at its area of
 * the atlas, so Pack has to run before them; until then every rect is all zeros.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tallafen.Common {
	public class PackTextureManager {
		public class Info {
			public string name;
			public Texture2D texture;
			public Rect rect;
		}

		private TextureFormat format;
		private bool mipmap;
		private Texture2D atlas;
		private Dictionary<string, Info> textureInfos = new Dictionary<string, Info>();

		public PackTextureManager(int width, int height, TextureFormat format = TextureFormat.RGB24, bool mipmap = false) {
			this.format = format;
			this.mipmap = mipmap;
			// The last argument creates the atlas in linear color space.
			this.atlas = new Texture2D(width, height, this.format, this.mipmap, true);
		}

		public int Count {
			get {
				return this.textureInfos.Count;
			}
		}

		public void PrepareTexture(string name, Texture2D tex) {
			// A null name or null texture is ignored without any error.
			if(tex == null || name == null) {
				return;
			}
			
			if(this.textureInfos.ContainsKey(name)) {
				// A repeated name replaces the texture but keeps the existing entry and its rect.
				this.textureInfos[name].texture = tex;
			} else {
				Info info = new Info {
					name = name,
					texture = tex,
				};

				this.textureInfos.Add(name, info);
			}
		}

		public bool HasTexture(string name) {
			return this.textureInfos.ContainsKey(name);
		}

		public Texture2D GetTexture(string name) {
			// An unknown name throws KeyNotFoundException; after Pack, this returns null.
			return this.textureInfos[name].texture;
		}

		public Rect GetTextureRect(string name) {
			return this.textureInfos[name].rect;
		}

		public void SetTexture(string name, GameObject obj, bool isUseSharedMaterial = true) {
			if(!this.textureInfos.ContainsKey(name)) {
				return;
			}

			var info = this.textureInfos[name];

			var simplePlane = obj.GetComponent<SimplePlane>();
			if(simplePlane != null) {
				simplePlane.UpdateMesh();
			}

			var mesh = obj.GetComponent<MeshFilter>().mesh;

			var offset = new Vector2(info.rect.x, info.rect.y);
			var scale = new Vector2(info.rect.width, info.rect.height);

			var uvs = mesh.uv;

			// There are two ways to map the atlas. The first sets offset and scale on the object's
			// own material. The second keeps the shared material at identity and rewrites the mesh
			// UVs instead, so objects that share one material can each show a different area.
			if(uvs.Length == 0 || !isUseSharedMaterial) {
				obj.renderer.material.mainTexture = this.atlas;
				obj.renderer.material.mainTextureOffset = offset;
				obj.renderer.material.mainTextureScale = scale;
			} else {
				obj.renderer.sharedMaterial.mainTexture = this.atlas;
				obj.renderer.sharedMaterial.mainTextureOffset = new Vector2(0f, 0f);
				obj.renderer.sharedMaterial.mainTextureScale = new Vector2(1f, 1f);

				var maxVec = new Vector2(0f, 0f);
				var minVec = new Vector2(1f, 1f);
				for(var i = 0; i < uvs.Length; i++) {
					var uv = uvs[i];
					// The whole UV vector is taken when either component passes. For quad UVs in
					// the order (0,0),(1,0),(0,1),(1,1), this ends with min (0,0) and max (1,1).
					if(maxVec.x < uv.x || maxVec.y < uv.y) {
						maxVec = uv;
					}
					if(minVec.x > uv.x || minVec.y > uv.y) {
						minVec = uv;
					}
				}

				var zero2oneUvs = new Vector2[uvs.Length];
				for(var i = 0; i < uvs.Length; i++) {
					var uv = uvs[i];
					zero2oneUvs[i] = Vector2.zero;
					// Stretches the UVs to the range 0 to 1 between min and max.
					zero2oneUvs[i].x = (uv.x - minVec.x) / (maxVec.x - minVec.x);
					zero2oneUvs[i].y = (uv.y - minVec.y) / (maxVec.y - minVec.y);
				}
				uvs = zero2oneUvs;

				//最後に、uvに対して属性値（scale, offset）を適用する
				var scaleUvs = new Vector2[uvs.Length];
				for(var i = 0; i < uvs.Length; i++) {
					// Each UV is centered, scaled and moved into the rect. For a rect at (0.5,0)
					// of size (0.25,0.5), UV (0,0) becomes (0.5,0) and UV (1,1) becomes
					// (0.75,0.5).
					var uv = uvs[i] - 0.5f * Vector2.one;
					scaleUvs[i] = Vector2.Scale(uv, scale);
					scaleUvs[i] += offset + scale / 2f;
				}

				uvs = scaleUvs;
				mesh.uv = uvs;
			}
		}

		public void SetSprite(string name, GameObject obj, float width, float height, Vector2 pivot) {
			if(!this.textureInfos.ContainsKey(name)) {
				return;
			}
			var info = this.textureInfos[name];

			var spRenderer = obj.GetComponent<SpriteRenderer>();
			if(spRenderer == null) {
				return;
			}
			// The position changes from normalized to pixels by using the atlas size; width and
			// height are already given in pixels, and the sprite uses 1 pixel per unit.
			var subtexRect = new Rect(
				info.rect.x * this.atlas.width,
				info.rect.y * this.atlas.height,
				width,
				height);
			var subSprite = Sprite.Create(this.atlas, subtexRect, pivot, 1f);
			spRenderer.sprite = subSprite;
		}

		private void PackTextures() {
			//リストに分けておく
			var atlasArr = new Texture2D[this.textureInfos.Count];
			var propsArr = new string[this.textureInfos.Count];
			int i = 0;
			foreach(var info in this.textureInfos.Values) {
				atlasArr[i] = info.texture;
				propsArr[i] = info.name;
				i++;
			}

			// Padding is 0. The rects come back in input order, which is why propsArr keeps the
			// names in that same order.
			Rect[] rectArr= this.atlas.PackTextures(atlasArr, 0);

			// UVの情報をとっておく
			for (i = 0; i < this.textureInfos.Count; ++i) {
				this.textureInfos[propsArr[i]].rect = rectArr[i];
			}

			//メモリは解放しておく
			foreach(var info in this.textureInfos.Values) {
				// Only the references are cleared, so GetTexture returns null from here on.
				info.texture = null;
			}

			// Compresses the atlas with the low-quality setting.
			this.atlas.Compress(false);
		}

		public void Pack() {
			// With no textures, nothing is packed and the atlas stays as it was created.
			if(this.Count > 0) {
				this.PackTextures();
			}
		}
	}
}
