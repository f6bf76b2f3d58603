// Stand-in for Microsoft.Maui.Controls.Compatibility (not served): UseMauiCompatibility, the
// renderer registry that AddCompatibilityRenderer fills, and the Android ViewRenderer base that a
// registered renderer derives from.
using System;
using System.Collections.Concurrent;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Compatibility.Hosting
{
    public static class AppHostBuilderExtensions
    {
        internal static bool Enabled;

        public static MauiAppBuilder UseMauiCompatibility(this MauiAppBuilder builder)
        {
            Enabled = true;
            return builder;
        }
    }

    public static class MauiHandlersCollectionExtensions
    {
        public static IMauiHandlersCollection AddCompatibilityRenderer(this IMauiHandlersCollection handlersCollection, Type controlType, Type rendererType)
        {
            if (!AppHostBuilderExtensions.Enabled)
                throw new InvalidOperationException("UseMauiCompatibility must be called before a compatibility renderer is added.");
            Registrar.Renderers[controlType] = rendererType;
            return handlersCollection;
        }
    }

    public static class Registrar
    {
        /// <summary>Renderer type per control type.</summary>
        public static ConcurrentDictionary<Type, Type> Renderers { get; } = new ConcurrentDictionary<Type, Type>();
    }
}

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.View
        where TView : View
        where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(global::Android.Content.Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        /// <summary>Hands the renderer the control it draws, as the platform does when it creates it.</summary>
        public void SetElement(Element element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        /// <summary>
        /// Here this only stores the control. The library's renderer is a view group that also adds
        /// the control as its child view.
        /// </summary>
        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }
    }
}
