/*
 * Wraps a compiled pixel shader as a WPF effect. A colour goes to shader constant register 0, and
 * the element being rendered goes in as sampler 0. The shader is loaded once in the static
 * constructor and shared by every instance.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace DrateTra.Task_Panes.WPF.Themes
{
    public class MonochromeEffect : ShaderEffect
    {
        /// <summary>
        /// Defaults to white; the callback copies each change into shader register c0.
        /// </summary>
        public static readonly DependencyProperty FilterColorProperty =
            DependencyProperty.Register("FilterColor", typeof(Color), typeof(MonochromeEffect),
                new UIPropertyMetadata(Colors.White,
                    PixelShaderConstantCallback(0)));

        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(MonochromeEffect), 0);

        public Color FilterColor
        {
            get
            {
                return (Color)GetValue(FilterColorProperty);
            }
            set
            {
                SetValue(FilterColorProperty, value);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public Brush Input
        {
            get { return (Brush)GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        static MonochromeEffect()
        {
            pixelShader = new PixelShader();
            pixelShader.UriSource = new Uri(@"pack://application:,,,/MODLR for Excel;component/WPFResources/Monochrome.ps");
        }

        static PixelShader pixelShader;

        public MonochromeEffect()
        {
            this.PixelShader = pixelShader;
            // These calls push the current values to the shader at creation, so it does not wait
            // for a property change to get them.
            UpdateShaderValue(FilterColorProperty);
            UpdateShaderValue(InputProperty);
        }
    }
}
