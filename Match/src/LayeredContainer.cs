/*
 * A widget that renders its children through its own render chain and lets the OnRender callback
 * record renderer commands into chosen layers of that chain. On each GetRenderObject, OnRender
 * runs first with rendering enabled. Each SetLayer call redirects the current renderer to a
 * per-layer deferred wrapper whose render object is inserted into the chain at that layer. Child
 * nodes are then added, the chain's objects are collected into one pooled render object, and a
 * finally block detaches every layer's current object and clears the chain for the next frame.
 */
using System;
using Lime;

namespace Match
{
    /// <summary>
    /// Same as Lime.Node.SubPresenterWorldCacheContainer, but allows to flexibly construct render chain and set layers inside RenderChain.Add().
    /// </summary>
    public class LayeredContainer : Widget
    {
        /// <summary>
        /// Private chain, separate from the parent's; the parent only sees this widget's single
        /// render object.
        /// </summary>
        private RenderChain renderChain = new RenderChain();
        private bool rendering;
        /// <summary>
        /// One presenter per layer, created lazily; valid layers are 0 to 99, and larger indices
        /// throw from the array access.
        /// </summary>
        private LayerCommandsPresenter[] commandsPresenters = new LayerCommandsPresenter[100];

        public LayeredContainer()
        {
            Presenter = DefaultPresenter.Instance;
        }

        /// <summary>
        /// Called on every render.
        /// </summary>
        public Action OnRender;

        /// <summary>
        /// Sets layer to render following commands.
        /// </summary>
        public void SetLayer(int layer)
        {
            // Only valid inside OnRender, since rendering is true only while that callback runs.
            if (!rendering)
            {
                throw new InvalidOperationException();
            }

            if (commandsPresenters[layer] == null)
            {
                commandsPresenters[layer] = new LayerCommandsPresenter();
            }

            var p = commandsPresenters[layer];
            // On the first SetLayer for this layer in the current frame, a pooled command object
            // is acquired, given this widget's transform, blending and shader, and added once to
            // the chain; later calls in the same frame reuse it.
            if (p.CurrentObject == null)
            {
                var ro = RenderObjectPool<LayerCommandsRenderObject>.Acquire();
                ro.Renderer.Transform1 = LocalToWorldTransform;
                ro.Renderer.Blending = GlobalBlending;
                ro.Renderer.Shader = GlobalShader;
                p.CurrentObject = ro;

                renderChain.CurrentLayer = layer;
                // The node is null because the presenter ignores it and returns its CurrentObject.
                renderChain.Add(null, p);
            }

            // From here renderer calls are recorded into the layer's deferred wrapper until
            // another SetLayer or the end of OnRender.
            RendererWrapper.Current = p.CurrentObject.Renderer;
        }

        /// <summary>
        /// Called when added to render chain.
        /// </summary>
        public override void AddToRenderChain(RenderChain chain)
        {
            if (GloballyVisible && ClipRegionTest(chain.ClipRegion)) {
                // The parent's clip region is copied so children in the private chain are clipped
                // the same way.
                renderChain.ClipRegion = chain.ClipRegion;
                AddSelfToRenderChain(chain, Layer);
            }
        }

        protected override bool PartialHitTest(ref HitTestArgs args)
        {
            // The container itself never takes hits.
            return false;
        }

        /// <summary>
        /// Provides render object of this widget for render list.
        /// </summary>
        protected override Lime.RenderObject GetRenderObject()
        {
            try
            {
                rendering = true;

                {
                    // guard against pushing RenderObjects into RenderObjectList when rendering directly
                    var old = RendererWrapper.Current;
                    RendererWrapper.Current = null;
                    try
                    {
                        OnRender.SafeInvoke();
                    }
                    finally
                    {
                        // Restores the previous renderer and closes the SetLayer window even if
                        // OnRender throws.
                        RendererWrapper.Current = old;
                        rendering = false;
                    }
                }
				
				// Children start at layer 0, because OnRender may have left CurrentLayer at
				// another value.
				renderChain.CurrentLayer = 0;
                foreach (var node in Nodes)
                {
                    if (node.RenderChainBuilder != null)
                    {
                        node.RenderChainBuilder.AddToRenderChain(renderChain);
                    }
                }

                var ro = RenderObjectPool<RenderObject>.Acquire();
                renderChain.GetRenderObjects(ro.Objects);
                return ro;
            }
            finally
            {
                // Detaches command objects so the next frame's SetLayer acquires new ones instead
                // of appending to this frame's.
                foreach (var p in commandsPresenters)
                {
                    if (p != null)
                    {
                        p.CurrentObject = null;
                    }
                }
                renderChain.Clear();
            }
        }

        class RenderObject : Lime.RenderObject
        {
            public RenderObjectList Objects = new RenderObjectList();

            protected override void OnRelease()
            {
                this.Objects.Clear();
            }

            public override void Render()
            {
                // State is pushed so matrices and depth settings changed by child objects don't
                // leak past this container.
                Renderer.PushState(RenderState.World | RenderState.View | RenderState.Projection | RenderState.DepthState | RenderState.Transform1);
                try {
                    Objects.Render();
                } finally {
                    Renderer.PopState();
                }
            }
        }

        class LayerCommandsRenderObject : Lime.RenderObject
        {
            public DeferredRendererWrapper Renderer = new DeferredRendererWrapper();

            public override void Render()
            {
                // Replays the recorded commands onto whichever renderer is current at render time.
                Renderer.ExecuteCommands(RendererWrapper.Current);
            }

            protected override void OnRelease()
            {
                // Recorded commands are dropped when the object goes back to the pool.
                Renderer.ClearCommands();
            }
        }

        class LayerCommandsPresenter : IPresenter
        {
            public LayerCommandsRenderObject CurrentObject;

            /// <summary>
            /// Ignores the node and returns whatever command object SetLayer attached this frame,
            /// or null.
            /// </summary>
            public Lime.RenderObject GetRenderObject(Node node)
            {
                return CurrentObject;
            }

            public virtual bool PartialHitTest(Node node, ref HitTestArgs args)
            {
                return false;
            }

            public virtual IPresenter Clone()
            {
                return (IPresenter)MemberwiseClone();
            }
        }
    }
}
