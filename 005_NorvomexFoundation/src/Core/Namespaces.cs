// A namespace of this library that a file imports without using any of its types.
namespace Norvomex.Foundation.ComponentModel { }
