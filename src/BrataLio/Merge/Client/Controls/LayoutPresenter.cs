/*
 * Shows a layout view model by putting it into a templated ContentPresenter and picking a
 * DataTemplate by the content's runtime type. Seven dependency properties feed it: the content
 * itself and one template per layout kind. Every property callback and OnApplyTemplate funnel into
 * UpdateContent, so the template choice is recomputed whenever either side changes, in whatever
 * order they arrive. Nothing is shown until the template part has been found and content has been
 * set.
 */
using System.Windows;
using System.Windows.Controls;
using BrataLio.Merge.Client.ViewModel;

namespace BrataLio.Merge.Client.Controls
{
    public class LayoutPresenter : Control
    {
        /// <summary>
        /// Ties the control to the style keyed by its own type, and sets IsTabStop to false so this
        /// wrapper is skipped when tabbing through the UI.
        /// </summary>
        public LayoutPresenter()
        {
            DefaultStyleKey = typeof(LayoutPresenter);
            IsTabStop = false;
        }

        /// <summary>
        /// Assigned in OnApplyTemplate and null until then, which is why UpdateContent checks it
        /// before use.
        /// </summary>
        private ContentPresenter _presenter;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The explicit cast throws if PART_Presenter is some other element type; a template
            // without that part leaves the field null, and the control then shows nothing.
            _presenter = (ContentPresenter) GetTemplateChild("PART_Presenter");
            // Content may have been set before the template existed, so it is applied here once
            // the presenter is available.
            UpdateContent();
        }

        /// <summary>
        /// Changing the content re-selects the template through UpdateContent.
        /// </summary>
        public static readonly DependencyProperty LayoutContentProperty
            = DependencyProperty.Register("LayoutContent", typeof (LayoutContentBase), typeof (LayoutPresenter), new PropertyMetadata(null, OnLayoutContentChanged));

        public LayoutContentBase LayoutContent
        {
            get { return (LayoutContentBase) GetValue(LayoutContentProperty); }
            set { SetValue(LayoutContentProperty, value); }
        }

        private static void OnLayoutContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutPresenter) d).UpdateContent();
        }


        /// <summary>
        /// Each template property re-runs UpdateContent on change, so a template assigned after the
        /// content still reaches the presenter.
        /// </summary>
        public static readonly DependencyProperty PivotLayoutTemplateProperty
            = DependencyProperty.Register("PivotLayoutTemplate", typeof (DataTemplate), typeof (LayoutPresenter), new PropertyMetadata(null, OnPivotLayoutTemplateChanged));

        public DataTemplate PivotLayoutTemplate
        {
            get { return (DataTemplate) GetValue(PivotLayoutTemplateProperty); }
            set { SetValue(PivotLayoutTemplateProperty, value); }
        }

        private static void OnPivotLayoutTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutPresenter) d).UpdateContent();
        }


        public static readonly DependencyProperty TileGridLayoutTemplateProperty
            = DependencyProperty.Register("TileGridLayoutTemplate", typeof (DataTemplate), typeof (LayoutPresenter), new PropertyMetadata(null, OnTileGridLayoutTemplateChanged));

        public DataTemplate TileGridLayoutTemplate
        {
            get { return (DataTemplate) GetValue(TileGridLayoutTemplateProperty); }
            set { SetValue(TileGridLayoutTemplateProperty, value); }
        }

        private static void OnTileGridLayoutTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutPresenter) d).UpdateContent();
        }


        public static readonly DependencyProperty CustomLayoutTemplateProperty
            = DependencyProperty.Register("CustomLayoutTemplate", typeof (DataTemplate), typeof (LayoutPresenter), new PropertyMetadata(null, OnCustomLayoutTemplateChanged));

        public DataTemplate CustomLayoutTemplate
        {
            get { return (DataTemplate) GetValue(CustomLayoutTemplateProperty); }
            set { SetValue(CustomLayoutTemplateProperty, value); }
        }

        private static void OnCustomLayoutTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutPresenter) d).UpdateContent();
        }



        public static readonly DependencyProperty CarouselLayoutTemplateProperty
            = DependencyProperty.Register("CarouselLayoutTemplate", typeof(DataTemplate), typeof(LayoutPresenter), new PropertyMetadata(null, OnCarouselLayoutTemplateChanged));

        public DataTemplate CarouselLayoutTemplate
        {
            get { return (DataTemplate)GetValue(CarouselLayoutTemplateProperty); }
            set { SetValue(CarouselLayoutTemplateProperty, value); }
        }

        private static void OnCarouselLayoutTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutPresenter)d).UpdateContent();
        }
        


        public static readonly DependencyProperty TileItemLayoutTemplateProperty
            = DependencyProperty.Register("TileItemLayoutTemplate", typeof (DataTemplate), typeof (LayoutPresenter), new PropertyMetadata(null, OnTileItemLayoutTemplateChanged));

        public DataTemplate TileItemLayoutTemplate
        {
            get { return (DataTemplate) GetValue(TileItemLayoutTemplateProperty); }
            set { SetValue(TileItemLayoutTemplateProperty, value); }
        }

        private static void OnTileItemLayoutTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutPresenter) d).UpdateContent();
        }

        public static readonly DependencyProperty LongListLayoutTemplateProperty
            = DependencyProperty.Register("LongListLayoutTemplate", typeof (DataTemplate), typeof (LayoutPresenter), new PropertyMetadata(null, OnLongListLayoutTemplateChanged));
        public DataTemplate LongListLayoutTemplate
        {
            get { return (DataTemplate) GetValue(LongListLayoutTemplateProperty); }
            set { SetValue(LongListLayoutTemplateProperty, value); }
        }
        private static void OnLongListLayoutTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LayoutPresenter) d).UpdateContent();
        }

        /// <summary>
        /// Assigns Content first, then the template of the first matching type in a fixed order:
        /// pivot, tile grid, custom, tile item, carousel tile item, long list. The checks use 'as',
        /// so a class deriving from an earlier checked type gets that earlier template. Content
        /// that matches none of these types keeps whatever ContentTemplate the presenter already
        /// had.
        /// </summary>
        private void UpdateContent()
        {
            // Both must exist: before OnApplyTemplate the presenter is null, and a null
            // LayoutContent changes nothing.
            if (_presenter != null && LayoutContent != null)
            {
                _presenter.Content = LayoutContent;

                var pivot = LayoutContent as PivotLayoutContent;
                if (pivot != null)
                {
                    _presenter.ContentTemplate = PivotLayoutTemplate;
                    // Returning after the first match keeps later type checks from replacing the
                    // chosen template.
                    return;
                }

                var tilegrid = LayoutContent as TileGridLayoutContent;
                if (tilegrid != null)
                {
                    _presenter.ContentTemplate = TileGridLayoutTemplate;
                    return;
                }
                var custom = LayoutContent as CustomLayoutContent;
                if (custom != null)
                {
                    _presenter.ContentTemplate = CustomLayoutTemplate;
                    return;
                }
                var tile = LayoutContent as TileItemLayoutContent;
                if (tile != null)
                {
                    _presenter.ContentTemplate = TileItemLayoutTemplate;
                    return;
                }

                var cartile = LayoutContent as CarouselTileItemLayoutContent;
                if (cartile != null)
                {
                    _presenter.ContentTemplate = CarouselLayoutTemplate;
                    return;
                }
                var longList = LayoutContent as LongListLayoutContent;
                if (longList != null)
                {
                    _presenter.ContentTemplate = LongListLayoutTemplate;
                }
            }
        }
    }
}
