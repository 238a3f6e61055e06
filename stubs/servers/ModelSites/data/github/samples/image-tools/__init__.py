# Sample custom nodes: ImageFlip,ImageCrop
NODE_CLASS_MAPPINGS = {
    "ImageFlip": type("ImageFlip", (), {}),
    "ImageCrop": type("ImageCrop", (), {}),
}
