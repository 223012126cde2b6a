/*
 * Picks the icon for a Java declaration from its alias and modifiers. Visibility is the first of
 * private, protected or public in the modifier list, falling back to "default". Field and method
 * icons are looked up by the alias with the visibility appended, while other declarations take
 * their alias icon with the visibility as an overlay. Every remaining modifier is then layered on
 * through IconProvider, which ignores names it has no overlay for.
 */
using System.Collections.Generic;

using Avalonia.Media;

using Codice.Tree;

using XDiffGui.Semantic;

namespace DiffAvalonia.Semantic.IconPrinters
{
    class JavaIconPrinter : IIconPrinter
    {
      internal JavaIconPrinter()
      {
        // No overlay is registered for "public", so a public visibility overlay returns the base
        // icon unchanged.
        Dictionary<string, IImage> overlays = new Dictionary<string, IImage>();
        overlays.Add(DEFAULT, XDiffImages.GetImage(JavaIcons.Name.DEFAULT));
        overlays.Add(PRIVATE, XDiffImages.GetImage(JavaIcons.Name.PRIVATE));
        overlays.Add(PROTECTED, XDiffImages.GetImage(JavaIcons.Name.PROTECTED));
        overlays.Add(ABSTRACT, XDiffImages.GetImage(JavaIcons.Name.ABSTRACT));
        overlays.Add(FINAL, XDiffImages.GetImage(JavaIcons.Name.FINAL));
        overlays.Add(NATIVE, XDiffImages.GetImage(JavaIcons.Name.NATIVE));
        overlays.Add(STATIC, XDiffImages.GetImage(JavaIcons.Name.STATIC));
        overlays.Add(SYNCHRONIZED, XDiffImages.GetImage(JavaIcons.Name.SYNCHRONIZED));
        overlays.Add(TRANSIENT, XDiffImages.GetImage(JavaIcons.Name.TRANSIENT));
        overlays.Add(VOLATILE, XDiffImages.GetImage(JavaIcons.Name.VOLATILE));

        mIconProvider = new IconProvider(overlays);
      }

      public IImage GetImage(Declaration declaration)
      {
        IModifiable modifiableDeclaration = declaration as IModifiable;
        // A declaration without modifiers gets the plain alias icon with no overlays.
        if (modifiableDeclaration == null)
          return GetImage(declaration.Alias);

        // Copies the modifiers so that removing the visibility below does not touch the
        // declaration's own collection.
        List<string> modifierList = new List<string>(modifiableDeclaration.Modifiers);

        string strVisibility = GetVisibility(modifierList);

        IImage image;

        if (NeedVisibilityDecorator(modifiableDeclaration))
          image = mIconProvider.GetOverlayedImage(GetImage(declaration.Alias), strVisibility);
        else
          image = GetImage(declaration.Alias + strVisibility);

        // Remove drops only the first matching entry. When visibility fell back to DEFAULT and the
        // list holds no "default", the list is unchanged. For example, a method with private and
        // static gets the alias+"private" icon, and then only the static overlay is applied.
        modifierList.Remove(strVisibility);

        foreach (string modifier in modifierList)
          image = mIconProvider.GetOverlayedImage(image, modifier);

        return image;
      }

      static IImage GetImage(string image)
      {
        return XDiffImages.GetImage(JavaIcons.GetIcon(image));
      }

      /// <summary>
      /// Returns false for fields and methods, whose visibility is part of the looked-up icon name,
      /// and true for every other declaration type.
      /// </summary>
      static bool NeedVisibilityDecorator(IModifiable modifiableDeclaration)
      {
        if (modifiableDeclaration is FieldDeclaration)
          return false;

        if (modifiableDeclaration is MethodDeclaration)
          return false;

        return true;
      }

      static string GetVisibility(List<string> modifierList)
      {
        foreach (string modifier in modifierList)
          if (IsVisibilityModifier(modifier))
            return modifier;

        return DEFAULT;
      }

      static bool IsVisibilityModifier(string modifier)
      {
        return
            (modifier == PRIVATE) ||
            (modifier == PROTECTED) ||
            (modifier == PUBLIC) ;
      }

      readonly IconProvider mIconProvider;

      const string DEFAULT = "default";
      const string PRIVATE = "private";
      const string PROTECTED = "protected";
      const string PUBLIC = "public";
      const string ABSTRACT = "abstract";
      const string FINAL = "final";
      const string NATIVE = "native";
      const string STATIC = "static";
      const string SYNCHRONIZED = "synchronized";
      const string TRANSIENT = "transient";
      const string VOLATILE = "volatile";
    }
}
