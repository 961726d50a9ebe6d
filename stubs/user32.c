/* Stand-in for Windows' user32.dll under Mono, with GetScrollInfo only: DisclaimerForm asks it for
   the text box's vertical scroll state. It reads Mono's own scroll bar of that TextBoxBase (the
   internal field vscroll) through Mono's embedding API, which the mono executable exports.
   Built as libuser32.so by src/Program.csproj; on Windows the real user32 answers. */

typedef struct { unsigned cbSize, fMask; int nMin, nMax; unsigned nPage; int nPos, nTrackPos; } SCROLLINFO;

void *mono_image_loaded(const char *name);
void *mono_class_from_name(void *image, const char *name_space, const char *name);
void *mono_class_get_method_from_name(void *klass, const char *name, int param_count);
void *mono_runtime_invoke(void *method, void *obj, void **params, void **exc);
void *mono_object_isinst(void *obj, void *klass);
void *mono_class_get_field_from_name(void *klass, const char *name);
void  mono_field_get_value(void *obj, void *field, void *value);
void *mono_class_get_property_from_name(void *klass, const char *name);
void *mono_property_get_value(void *prop, void *obj, void **params, void **exc);
void *mono_object_unbox(void *obj);

static int property(void *klass, void *obj, const char *name)
{
    void *exc = 0;
    void *boxed = mono_property_get_value(mono_class_get_property_from_name(klass, name), obj, 0, &exc);
    return exc || !boxed ? 0 : *(int *)mono_object_unbox(boxed);
}

int GetScrollInfo(void *hwnd, int nBar, SCROLLINFO *si)
{
    void *image = mono_image_loaded("System.Windows.Forms");
    if (nBar != 1 || !image) return 0;
    void *control   = mono_class_from_name(image, "System.Windows.Forms", "Control");
    void *textBox   = mono_class_from_name(image, "System.Windows.Forms", "TextBoxBase");
    void *scrollBar = mono_class_from_name(image, "System.Windows.Forms", "ScrollBar");

    void *exc = 0, *args[] = { &hwnd };
    void *window = mono_runtime_invoke(mono_class_get_method_from_name(control, "FromHandle", 1), 0, args, &exc);
    if (exc || !window || !mono_object_isinst(window, textBox)) return 0;

    void *vscroll = 0;
    mono_field_get_value(window, mono_class_get_field_from_name(textBox, "vscroll"), &vscroll);
    if (!vscroll) return 0;

    si->nMin  = property(scrollBar, vscroll, "Minimum");
    si->nMax  = property(scrollBar, vscroll, "Maximum");
    si->nPage = (unsigned)property(scrollBar, vscroll, "LargeChange");
    si->nPos  = si->nTrackPos = property(scrollBar, vscroll, "Value");
    return 1;
}
